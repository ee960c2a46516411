/*
 * Shows the Build Together chat as an icon with an unread count and a panel that opens and closes,
 * fed from CollaborationManager.current. Instantiate creates the prefab from Resources and records
 * it in the static current. Start subscribes to the manager's chat and close events and hooks the
 * input's submit, and OnDestroy removes those subscriptions. Each change, whether the panel opens
 * or closes or a message arrives, rebuilds the count and the text from the manager's full
 * chatMsgList.
 */
using UnityEngine;

/// <summary>
/// The Build Together chat: an icon counting unread messages that opens a panel with the messages
/// and a line to write one. It goes away when the session closes.
/// </summary>
public class ChatPopUpIcon : MonoBehaviour
{
    /// <summary>
    /// Holds the most recently instantiated icon. OnDestroy clears it only while it still points to
    /// that icon, so a newer icon stays recorded.
    /// </summary>
    public static ChatPopUpIcon current;

    public UILabel m_Label_Unread;
    public GameObject m_GameObject_ChatPanel;
    public UILabel m_Label_Messages;
    public UIInput m_Input_Message;

    /// <summary>
    /// The list count taken at the last update while the panel was open; the unread number is the
    /// present count minus this.
    /// </summary>
    private int m_unread;

    public static ChatPopUpIcon Instantiate()
    {
        // When an object named PanelForOverlay exists, the icon is parented under it; otherwise it
        // is created at the scene root.
        GameObject panelForOverlay = GameObject.Find("PanelForOverlay");
        GameObject go = panelForOverlay == null
            ? Instantiate(Resources.Load("ChatPopUpIcon")) as GameObject
            : Instantiate(Resources.Load("ChatPopUpIcon"), panelForOverlay.transform) as GameObject;
        current = go.GetComponent<ChatPopUpIcon>();
        return current;
    }

    private void Start()
    {
        // Subscribes without a null check, so CollaborationManager.current must already exist when
        // Start runs.
        CollaborationManager.current.OnReceiveChatMsg += OnReceiveChat;
        CollaborationManager.current.onClosed += OnClosed;
        EventDelegate.Add(m_Input_Message.onSubmit, OnSubmit);
        // The panel starts closed, so messages already in the list count as unread until it is
        // first opened.
        m_GameObject_ChatPanel.SetActive(false);
        UpdateContents();
    }

    private void OnDestroy()
    {
        // The manager may already be gone when this is destroyed.
        if (CollaborationManager.current != null)
        {
            CollaborationManager.current.OnReceiveChatMsg -= OnReceiveChat;
            CollaborationManager.current.onClosed -= OnClosed;
        }
        if (current == this)
            current = null;
    }

    private void OnClick()
    {
        m_GameObject_ChatPanel.SetActive(!m_GameObject_ChatPanel.activeSelf);
        UpdateContents();
    }

    private void OnReceiveChat(Collaboration_Chat msg)
    {
        UpdateContents();
    }

    private void OnSubmit()
    {
        // Blank or whitespace-only text is not sent, but the input is cleared either way.
        if (!string.IsNullOrWhiteSpace(m_Input_Message.value))
            CollaborationManager.current.sendChatMessage(m_Input_Message.value);
        m_Input_Message.value = "";
    }

    private void OnClosed()
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// Messages are read once the panel is open.
    /// </summary>
    private void UpdateContents()
    {
        var chats = CollaborationManager.current.chatMsgList;
        // Example: the panel was last open at 3 messages and 2 more arrive while it is closed,
        // giving 5 - 3 = 2 unread. Opening it sets m_unread to 5, so the count is 0 and the label
        // hides.
        if (m_GameObject_ChatPanel.activeSelf)
            m_unread = chats.Count;
        int unread = chats.Count - m_unread;
        m_Label_Unread.gameObject.SetActive(unread > 0);
        m_Label_Unread.text = unread.ToString();

        // The whole text is rebuilt on each call, one "name: text" line per message.
        var text = new System.Text.StringBuilder();
        foreach (Collaboration_Chat chat in chats)
            text.AppendLine(chat.builderName + ": " + chat.chatString);
        m_Label_Messages.text = text.ToString();
    }
}
