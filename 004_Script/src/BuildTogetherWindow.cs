using UnityEngine;

/// <summary>
/// The Build Together window: hosts a session with the password on the port last used, or joins the
/// session of the host named with the password; the sessions found on the local network are listed.
/// Leave ends the session. The window closes once a session is hosted or joined.
/// </summary>
public class BuildTogetherWindow : MonoBehaviour
{
    public static BuildTogetherWindow current;

    [SerializeField] UIInput inputPassword;
    [SerializeField] UIInput inputHostName;
    [SerializeField] UILabel labelSessions;
    [SerializeField] UILabel labelRelayService;
    [SerializeField] UIButton buttonHost;
    [SerializeField] UIButton buttonJoin;
    [SerializeField] UIButton buttonLeave;
    [SerializeField] UIEventListener eventListenerClose;

    private volatile bool m_isHostFound;

    public static BuildTogetherWindow Instantiate()
    {
        if (current == null) current = YesNoWindow.OpenWindow<BuildTogetherWindow>("UI Elements/BuildTogetherWindow");
        return current;
    }

    void Start()
    {
        bool isConnected = CollaborationManager.current.isConnected;
        buttonHost.isEnabled = !isConnected;
        buttonJoin.isEnabled = !isConnected;
        buttonLeave.isEnabled = isConnected;
        EventDelegate.Add(buttonHost.onClick, OnClickHost);
        EventDelegate.Add(buttonJoin.onClick, OnClickJoin);
        EventDelegate.Add(buttonLeave.onClick, OnClickLeave);
        eventListenerClose.onClick += obj => Close();

        // Hosts answer from the discovery thread.
        CollaborationManager.OnFoundHost += OnFoundHost;
        if (!isConnected) CollaborationManager.current.DiscoverHost();
    }

    void OnDestroy()
    {
        CollaborationManager.OnFoundHost -= OnFoundHost;
    }

    void OnFoundHost()
    {
        m_isHostFound = true;
    }

    /// <summary>
    /// Sessions also go through the relay service while the external links name it.
    /// </summary>
    void Update()
    {
        labelRelayService.text = CollaborationManager.current.IsRelayServiceOnline ? "Relay service online" : "Local network only";
        if (m_isHostFound)
        {
            m_isHostFound = false;
            labelSessions.text = string.Join("\n", CollaborationManager.current.LocalHostNameToInfoDic.Keys);
        }
    }

    void OnClickHost()
    {
        if (CollaborationManager.current.SetupServer(Preferences.Instance.PriviNexConfig.LastlyUsedPortNumberForBuildTogether, inputPassword.value))
            Close();
    }

    void OnClickJoin()
    {
        string hostName = inputHostName.value.Trim();
        if (CollaborationManager.current.VerifyHost(hostName, inputPassword.value) != 1)
            OkayWindow.Instantiate("The host name or the password is wrong.", "Fail to Join");
        else if (CollaborationManager.current.SetupClient(hostName, inputPassword.value))
            Close();
    }

    void OnClickLeave()
    {
        CollaborationManager.current.Close();
        Close();
    }

    void Close()
    {
        current = null;
        YesNoWindow.CloseWindow(gameObject);
    }
}
