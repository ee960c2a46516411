/*
 * Keeps one shared LDraw model in sync between a hosting instance and joined builders. The host
 * runs a CollaborationServer and each builder a CollaborationClient; both push received messages
 * into a locked queue, which a single coroutine, HandleMessage_CO, drains one message at a time on
 * the main thread. Local edits go out through the public lower-case methods (addBricks,
 * deleteSteps and the like). The host checks some changes, applies them, rewrites their ids and
 * rebroadcasts them, and receivers apply changes they did not start. Objects are addressed by
 * integer ids: the host issues positive ids, a builder gives its own new objects negative ids
 * until the host's echo maps them, and each message's uid/luid pair carries both. A UDP broadcast
 * and reply finds hosts on the local network, a relay service is the fallback for finding and
 * reaching one, and the TargetFile setter resets every id map, so the file must be in place before
 * id-bearing messages are handled.
 */
using PriviNex;
using Newtonsoft.Json;
using Script.Collaboration.RelayServiceResponse;
using Script.Patcher;
using Script.Physics;
using Script.Services;
using Studio;
using Studio.Connectivity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using UnityEngine;
using Zenject;
using UPnP;
using Script.PriviNex.Analytics;

public class CollaborationManager : MonoBehaviour
{
    /// <summary>
    /// Relay query used by GetSessionInfo; string.Format inserts the cached relay base URI, the
    /// host name and the password as given, with no escaping applied.
    /// </summary>
    private const string k_GetSessionInfoUriFormat = "{0}/GetSessionInfo?hostname={1}&pwd={2}";

    /// <summary>
    /// Assigned in Start, so static readers see null until this component's Start has run.
    /// </summary>
    public static CollaborationManager current;
    
    /// <summary>
    /// Only one of _client and _server serves a session, chosen by mIsServer; Close terminates the
    /// active one but does not clear either field.
    /// </summary>
    private CollaborationClient _client;
    private IColliderDatabaseService _colliderDatabaseService;
    private ColliderFileReader _colliderFileReader;
    private IConnectivityDatabaseService _connectivityDatabaseService;
    private ConnectivityFileReader _connectivityFileReader;
    private ConnectivityFileWriter _connectivityFileWriter;
    /// <summary>
    /// Public address and port of the host, written by SetupServer only when an earlier
    /// getExternalIPAddress call has set publicIPAddress.
    /// </summary>
    private string _hostAddress;
    private ILoadedFileService _loadedFileService;
    private string _relayServiceUri;
    private CollaborationServer _server;

    /// <summary>
    /// Set by OnDisconnected_Client and consumed by Update, which does the actual state change and
    /// raises onConnectionStateChanged there, then clears it.
    /// </summary>
    public bool changeToDisconnected;
    /// <summary>
    /// Once false, the message loop, the leave-timeout sweep and every polling wait inside the
    /// handlers stop at their next check.
    /// </summary>
    public bool isConnected = false;
    /// <summary>
    /// Set by updateBricksTransform and cleared by Update when it sends, so several moves between
    /// two sends go out as one message.
    /// </summary>
    private bool isNeedToUpdateBricksTransform;
    /// <summary>
    /// While true, HandleMessage_CO stops dequeuing, so edits that arrive during the model download
    /// wait in the queue instead of touching a half-built file.
    /// </summary>
    private bool isOnLoadingModel;
    /// <summary>
    /// Set only when UPnP discovery succeeds; Close then asks the gateway to delete the TCP
    /// forwarding rule for the last used port.
    /// </summary>
    private bool isUnderUPnP;
    /// <summary>
    /// The session password encrypted with itself as key; UdpListener puts this string into LAN
    /// advertisements in place of the plain password.
    /// </summary>
    private string lastlyUsedEncryptedPwd;
    private float lastSendBricksTransformTime;
    /// <summary>
    /// Enumerator of the running HandleMessage_CO; SetupServer or OnConnectedToHost start a new one
    /// for each session.
    /// </summary>
    private IEnumerator MessageHanlder;
    public string mServerIPAddr;
    public string myId;
    /// <summary>
    /// Both start as the local interface address from getIP; publicIPAddress is replaced only when
    /// UPnP discovery and the public address lookup both succeed.
    /// </summary>
    private IPAddress privateIPAddress;
    private IPAddress publicIPAddress;
    private UdpClient receivingUdpClient;
    private UdpClient sendingUdpClient;
    /// <summary>
    /// Backing field; LoadModel_ClientCO writes it directly to install the downloaded file without
    /// the setter's map reset.
    /// </summary>
    private LDrawFile targetFile;
    /// <summary>
    /// The UDP threads stop either because their field no longer refers to them or because their
    /// socket was closed; see UdpListener and UdpSender.
    /// </summary>
    private Thread udpListeningThread;
    private Thread udpSendingThread;

    /// <summary>
    /// Reading this property has a side effect: on success it refreshes the cached relay URI that
    /// hosting, joining and session lookup all use.
    /// </summary>
    public bool IsRelayServiceOnline => GetRelayServiceUri();

    /// <summary>
    /// Switching to a different file wipes every object-to-id map, restarts all three counters and
    /// then assigns fresh ids to the new file using the current mIsServer; assigning the same file
    /// again does nothing, and assigning null only clears.
    /// </summary>
    public LDrawFile TargetFile
    {
        get => targetFile;
        set
        {
            if (targetFile != value)
            {
                uidToLDrawModelMap.Clear();
                ldrawModelToUIDMap.Clear();
                uidToLDrawStepMap.Clear();
                ldrawStepToUIDMap.Clear();
                uidToLDrawPartMap.Clear();
                ldrawPartToUIDMap.Clear();
                _guidToluidMap.Clear();

                // Local ids count down from -1 and host ids count up from 1, so the sign tells
                // whose numbering an id belongs to; 0 is never issued, which lets a failed
                // TryGetValue's default stand for unknown.
                luidGenerator = -1;
                _guidGenerator = 1;
                msgUIDGenerator = 1;
                targetFile = value;
                // Runs after the counters reset, so the new file's first id is 1 on the host or -1
                // on a client.
                generateGUIDDictionay();
            }
        }
    }

    public string CachedHostAddress => _hostAddress;

    /// <summary>
    /// Raised on the UDP discovery thread, not the main thread, each time an advertisement is
    /// stored in LocalHostNameToInfoDic.
    /// </summary>
    public static event Action OnFoundHost;

    public event Action onClosed;

    public event Action onConnectionStateChanged;

    public event Action onJoinOrLeaveBuilder;

    public event Action<Collaboration_Chat> OnReceiveChatMsg;

    /// <summary>
    /// A null or empty answer from the repository leaves the cached URI untouched, so the last good
    /// value stays in use.
    /// </summary>
    private bool GetRelayServiceUri()
    {
        var relayServiceUri = NetworkRepository.Instance.GetRelayServiceUri();

        if (!string.IsNullOrEmpty(relayServiceUri))
        {
            _relayServiceUri = relayServiceUri;
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// A client post-decrements from -1 (-1, -2, -3, ...) and the host post-increments from 1 (1,
    /// 2, 3, ...); both counters restart whenever TargetFile changes.
    /// </summary>
    private int generateGUID(bool isHost)
    {
        if (!isHost) return luidGenerator--;
        return _guidGenerator++;
    }

    /// <summary>
    /// Message ids key undoActionDic, so a refused message can find the undo actions recorded for
    /// it; they restart at 1 with each new TargetFile.
    /// </summary>
    private int GenerateMSGUID()
    {
        return msgUIDGenerator++;
    }

    /// <summary>
    /// Each new user id gets slot count % 4, so the first four users get slots 0, 1, 2 and 3 and
    /// the fifth wraps to 0. The color of a slot is built once and cached in _colorForClient: slot
    /// 0 is white, slot 1 falls to the (1 % 4) + 1 == 2 test and is dark red, slot 2 is magenta and
    /// slot 3 grey, all at alpha 0.3.
    /// </summary>
    public Color getColorForClientByID(string userId)
    {
        var colorIndex = 0;
        if (!userIdToColorIndexDic.TryGetValue(userId, out colorIndex))
        {
            colorIndex = userIdToColorIndexDic.Count % 4;
            userIdToColorIndexDic.Add(userId, colorIndex);
        }

        if (_colorForClient.TryGetValue(colorIndex, out var result))
        {
            return result;
        }
        else
        {
            if (colorIndex == 0)
            {
                _colorForClient.Add(colorIndex, new Color(1f, 1f, 1f, 0.3f));
            }
            else if ((colorIndex % 4) + 1 == 1)
            {
                _colorForClient.Add(colorIndex, new Color(1f, 1f, 0f, 0.3f));
            }
            else if ((colorIndex % 4) + 1 == 2)
            {
                _colorForClient.Add(colorIndex, new Color(0.5f, 0f, 0f, 0.3f));
            }
            else if ((colorIndex % 4) + 1 == 3)
            {
                _colorForClient.Add(colorIndex, new Color(1f, 0f, 1f, 0.3f));
            }
            else if ((colorIndex % 4) + 1 == 4)
            {
                _colorForClient.Add(colorIndex, new Color(0.5f, 0.5f, 0.5f, 0.3f));
            }

            return _colorForClient[colorIndex];
        }
    }

    /// <summary>
    /// Returns the first IPv4 unicast address of the first Ethernet or Wi-Fi interface in the order
    /// the system lists them, without checking whether the interface is up; null when none has one.
    /// </summary>
    private IPAddress getIP()
    {
        var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
        foreach (var curNetworkInterface in networkInterfaces)
        {
            if (curNetworkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
                curNetworkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)

            {
                foreach (var curAddress in curNetworkInterface.GetIPProperties().UnicastAddresses)
                {
                    if (curAddress.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        return curAddress.Address;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the local address unless it is private and a UPnP gateway answers; only then is the
    /// public address looked up, and a failed lookup is logged and the local address kept. Also
    /// sets privateIPAddress, which UdpListener advertises.
    /// </summary>
    public string getExternalIPAddress()
    {
        privateIPAddress = publicIPAddress = getIP();

        // A local address that is already public skips UPnP and is returned as is.
        if (isPrivateAddress(privateIPAddress.ToString()))
        {
            Debug.Log("isPrivate IP Address: " + privateIPAddress.ToString());

            try
            {
                // Try to use UPnP
                if (NAT.Discover())
                {
                    isUnderUPnP = true;
                    Debug.Log("NAT supports UPnP");

                    try
                    {
                        publicIPAddress = IPAddress.Parse(PriviNexManager.Instance.getMyPublicIPAddress());
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        return publicIPAddress.ToString();
    }

    private bool isPrivateAddress(string ipAddress)
    {
        // 192.168.0.0 - 192.168.255.255
        if (ipAddress.StartsWith("192.168.")) return true;
        // 10.0.0.0 - 10.255.255.255
        if (ipAddress.StartsWith("10.")) return true;
        // 172.16.0.0 - 172.31.255.255
        for (var i = 0; i < 16; i++)
        {
            if (ipAddress.StartsWith("172." + (16 + i) + ".")) return true;
        }

        return false;
    }

    /// <summary>
    /// Starts hosting the currently loaded file. mIsServer is set before TargetFile so the setter
    /// hands out positive host ids; the server's receive callback only enqueues, leaving every
    /// change to HandleMessage_CO on the main thread. The result is always true.
    /// </summary>
    public bool SetupServer(int port, string pwd)
    {
        // The password serves as both plaintext and key, so a client that knows it can compute the
        // same string.
        lastlyUsedEncryptedPwd = Encrypt(pwd, pwd);

        mIsServer = true;
        myId = PriviNexLoginService.Instance.LoggedInUser?.UserId;

        // The host enters itself in both roster maps with a "(Host)" suffix; OnJoinABuilder later
        // adds each builder beside it.
        _builderNameToIdDic.Clear();
        _builderNameToIdDic.Add(PriviNexLoginService.Instance.LoggedInUser?.Username + "(Host)", myId);

        idToBuilderNameDic.Clear();
        idToBuilderNameDic.Add(myId, PriviNexLoginService.Instance.LoggedInUser?.UserId + "(Host)");

        selectingBricksByBuilders.Clear();
        selectingBricksByBuilders.Add(myId, new List<LDrawPart>());

        TargetFile = _loadedFileService.LoadedFile;
        Tabbar.Current.UpdateTabbarItemForCollaboration(targetFile, true);

        // Drops messages left from an earlier session before the new server can enqueue any.
        receivingMsgQueue.Clear();
        _server = new CollaborationServer(NetworkRepository.Instance, PriviNexLoginService.Instance);
        _server.onReceiveMsg += msg =>
        {
            // The enqueue takes the same lock as the dequeue in HandleMessage_CO.
            lock (this) receivingMsgQueue.Enqueue(msg);
        };
        _server.onConnected += OnClientConnected;
        _server.onDisconnected += OnClientDisconnected;
        
        _server.setUpServer(_relayServiceUri, port, pwd);
        isConnected = true;
        isClosed = false;

        // Only written when publicIPAddress is known; otherwise the value from an earlier session
        // stays.
        if (publicIPAddress != null) _hostAddress = publicIPAddress + ":" + port;

        if (onConnectionStateChanged != null) onConnectionStateChanged();

        if (ChatPopUpIcon.current == null)
        {
            ChatPopUpIcon.Instantiate();
        }

        // Starts the inactivity sweep, the LAN discovery responder and the message loop; the two
        // coroutines end once isConnected turns false, and Close stops the UDP listener.
        StartCoroutine(coRoutineCheckLeaveBuilder());

        setUpUDPListener();

        MessageHanlder = HandleMessage_CO();
        StartCoroutine(MessageHanlder);

        return true;
    }

    /// <summary>
    /// Host-side timeout sweep every 10 s: a builder whose last SelectingBricks message, recorded
    /// in OnSelectingBricks, is more than 60 s old is announced as leaving and dropped from every
    /// roster map. For example, a builder last heard at t = 100 is removed at the first sweep after
    /// t = 160. Removal is deferred to victimIdList because removing from _idToLastPingTime inside
    /// its own foreach would throw.
    /// </summary>
    private IEnumerator coRoutineCheckLeaveBuilder()
    {
        var victimIdList = new List<string>();
        for (;;)
        {
            if (!isConnected) break;
            foreach (var curId in _idToLastPingTime.Keys)
            {
                if (Time.time - _idToLastPingTime[curId] > 60)
                {
                    leaveFromHost(curId);
                    victimIdList.Add(curId);
                }
            }

            if (victimIdList.Count > 0)
            {
                foreach (var id in victimIdList)
                {
                    _idToLastPingTime.Remove(id);
                    if (idToBuilderNameDic.ContainsKey(id))
                    {
                        _builderNameToIdDic.Remove(idToBuilderNameDic[id]);
                    }

                    idToBuilderNameDic.Remove(id);
                    selectingBricksByBuilders.Remove(id);
                }

                victimIdList.Clear();

                // Raised once per sweep that removed anyone, not once per removed builder.
                if (onJoinOrLeaveBuilder != null) onJoinOrLeaveBuilder();
            }

            yield return new WaitForSeconds(10f);
        }
    }

    /// <summary>
    /// Returns 1 when the host is reachable with this password, -2 when a LAN-discovered host
    /// rejects the password, and -1 when the host is not in the LAN list and the relay lookup
    /// returns nothing. A LAN host never reaches the relay check.
    /// </summary>
    public int VerifyHost(string hostName, string pwd)
    {
        if (LocalHostNameToInfoDic.TryGetValue(hostName, out var hostInfo))
        {
            if (!hostInfo.Verify(pwd))
            {
                return -2;
            }

            return 1;
        }

        if (GetSessionInfo(hostName, pwd) == null)
        {
            return -1;
        }

        return 1;
    }

    /// <summary>
    /// Blocking HTTP call; any exception, from the request or from JSON parsing, becomes null,
    /// which callers treat as an unknown session.
    /// </summary>
    private SessionInfoResponse GetSessionInfo(string hostName, string pwd)
    {
        var getSessionInfoUri = string.Format(k_GetSessionInfoUriFormat, _relayServiceUri, hostName, pwd);

        try
        {
            return JsonConvert.DeserializeObject<SessionInfoResponse>(NetworkRepository.GetStringFromURL(getSessionInfoUri, 5));
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Tries up to three ways to connect, each only if the one before left isClosed true: the LAN
    /// address from discovery, then the address the relay reports for the session, then a tunnel
    /// through the relay itself. CreateClient clears isClosed before each attempt and a thrown
    /// exception sets it back, so success here means ConnectTo returned without throwing; the join
    /// and model download follow in OnConnectedToHost.
    /// </summary>
    public bool SetupClient(string hostName, string pwd)
    {
        if (hostName == null) return false;

        myId = PriviNexLoginService.Instance.LoggedInUser?.UserId;

        // Marks the session closed first so the fallback chain below starts; only CreateClient
        // clears it.
        mIsServer = false;
        isClosed = true;

        receivingMsgQueue.Clear();

        if (LocalHostNameToInfoDic.TryGetValue(hostName, out var hostInfo))
        {
            try
            {
                _client = CreateClient();

                _client.ConnectTo(hostInfo.IPAddress, hostInfo.Port);
            }
            catch (Exception e)
            {
                isConnected = false;
                isClosed = true;
                Debug.LogException(e);
            }
        }

        if (isClosed)
        {
            try
            {
                var sessionInfo = GetSessionInfo(hostName, pwd);
                // A null session leaves isClosed true, so the relay tunnel below is tried next.
                if (sessionInfo != null)
                {
                    _client = CreateClient();

                    _client.ConnectTo(sessionInfo.IpAddress, sessionInfo.PortNo);
                } 
            }
            catch (Exception e)
            {
                isConnected = false;
                isClosed = true;
                Debug.LogException(e);
            }

            if (isClosed)
            {
                try
                {
                    _client = CreateClient();

                    _client.ConnectToWithRelayService(_relayServiceUri, hostName, pwd);     
                }
                catch (Exception e)
                {
                    isConnected = false;
                    isClosed = true;
                    Debug.LogException(e);
                }
            }
        }

        if (!isClosed && ChatPopUpIcon.current == null)
        {
            ChatPopUpIcon.Instantiate();
        }

        return !isClosed;
    }
    
    /// <summary>
    /// Each attempt builds a fresh client wired like the server: received messages go to the locked
    /// queue and the connect and disconnect callbacks go to OnConnectedToHost and
    /// OnDisconnected_Client. Setting isClosed false here, before ConnectTo, is what lets
    /// SetupClient read a thrown exception as failure.
    /// </summary>
    private CollaborationClient CreateClient()
    {
        var client = new CollaborationClient();

        client.OnReceiveMsg += (msg) =>
        {
            lock (this) receivingMsgQueue.Enqueue(msg);
        };
        client.OnDisconnected += OnDisconnected_Client;
        client.OnConnected += OnConnectedToHost;

        isConnected = true;
        isClosed = false;

        return client;
    }

    /// <summary>
    /// Ends the session for either role: announces the local builder's departure with the immediate
    /// send variant before the connection is terminated, clears the rosters and chat, stops both
    /// UDP threads, and sets TargetFile to null, which empties every id map. Update calls it after
    /// a disconnect only when no file is set.
    /// </summary>
    public void Close()
    {
        chatMsgList.Clear();

        _builderNameToIdDic.Clear();
        _clientIdGenerator = 1;

        selectingBricksByBuilders.Clear();
        idToBuilderNameDic.Clear();
        _builderNameToIdDic.Clear();

        if (mIsServer)
        {
            if (_server != null)
            {
                leaveFromHost(myId);
                _server.terminate();

                try
                {
                    if (isUnderUPnP)
                    {
                        // Uses the port stored in preferences, the same value UdpListener
                        // advertises.
                        NAT.DeleteForwardingRule(Preferences.Instance.PriviNexConfig.LastlyUsedPortNumberForBuildTogether, ProtocolType.Tcp);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
        else
        {
            if (_client != null)
            {
                leaveFromHost(myId);

                try
                {
                    _client.Terminate();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        isConnected = false;
        isClosed = true;

        // Nulling the field makes UdpListener's loop condition false; closing the socket just
        // after makes its blocking Receive throw, so the loop gets to test that condition.
        if (udpListeningThread != null && udpListeningThread.IsAlive)
        {
            udpListeningThread = null;
        }

        if (receivingUdpClient != null) receivingUdpClient.Close();

        // UdpSender has a fixed 50-attempt loop rather than a field check; closing its socket
        // makes the remaining Receive calls throw, each caught and logged.
        if (udpSendingThread != null && udpSendingThread.IsAlive)
        {
            udpSendingThread = null;
        }

        if (sendingUdpClient != null) sendingUdpClient.Close();

        // Goes through the setter, which clears every id map and counter; generateGUIDDictionay
        // then returns at once for null.
        TargetFile = null;

        if (onClosed != null) onClosed();

        if (ProgressBox.current != null)
        {
            ProgressBox.current.Complete();
        }
    }

    /// <summary>
    /// Sends this builder's current selection as part ids once per second; a selected part without
    /// an id is sent as 0. On the host these messages double as the liveness ping checked by
    /// coRoutineCheckLeaveBuilder.
    /// </summary>
    private IEnumerator coRoutineForPeriodicSendingSelectingBricks()
    {
        for (;;)
        {
            if (isClosed) break;

            if (!isConnected)
                yield return new WaitForSeconds(3f);

            var msgA = new Collaboration_SelectingBricks();

            msgA.initiatorId = myId;

            var selectingBricks = new List<LDrawPart>(SelectionManager.Instance.SelectingList);
            msgA.guid = new int[selectingBricks.Count];
            for (var i = 0; i < selectingBricks.Count; i++)
            {
                var part = selectingBricks[i];
                ldrawPartToUIDMap.TryGetValue(part, out msgA.guid[i]);
            }

            if (mIsServer)
                _server.sendToAll(msgA);
            else
                _client.SendToServer(msgA);

            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// A newly connected builder is sent a Connect message; HandleMessage_CO lets Connect through
    /// even before a file is loaded.
    /// </summary>
    public void OnClientConnected(CollaborationClientHandler handler)
    {
        var msgA = new Collaboration_Connect();

        _server.sendToClient(handler, msgA);
    }

    public void OnClientDisconnected(CollaborationClientHandler handler)
    {
    }

    // this method derives models to sendout from the given model and targetfile
    private HashSet<LDrawModel> ExtractCustomModels(LDrawModel model)
    {
        // Breadth-first walk from the given model through parts whose model is custom. A custom
        // model that already has an id in ldrawModelToUIDMap is neither added nor walked, but the
        // starting model is always included.
        var derivedModelSet = new HashSet<LDrawModel>();
        var queue = new Queue<LDrawModel>();

        queue.Enqueue(model);

        while (queue.Count != 0)
        {
            var curModel = queue.Dequeue();
            derivedModelSet.Add(curModel);

            var steps = curModel.Steps;
            foreach (var curStep in steps)
            {
                var primitives = curStep.SubPrimitives;
                foreach (var curPrimitive in primitives)
                {
                    if (curPrimitive is LDrawPart)
                    {
                        var part = curPrimitive as LDrawPart;
                        var subModel = part.Model;
                        // queue.Contains only guards the pending queue; a model already dequeued
                        // can be queued again, and the HashSet absorbs the repeat.
                        if (subModel.IsCustomModel && !queue.Contains(subModel) &&
                            !ldrawModelToUIDMap.ContainsKey(subModel))
                        {
                            queue.Enqueue(subModel);
                        }
                    }
                }
            }
        }

        return derivedModelSet;
    }

    private void GenerateCustomModelInfo(ICollection<LDrawModel> collection, out string modelContents,
        out string connContents, out string collContents)
    {
        var stringBuilder = new StringBuilder();
        var connStringBuilder = new StringBuilder();
        var collStringBuilder = new StringBuilder();
        foreach (var curModel in collection)
        {
            stringBuilder.Append(string.Format("0 BUILD_TOGETHER_CUSTOM_MODEL {0} {1}\r\n", curModel.FileName,
                curModel.ModelType));
            stringBuilder.Append(curModel.write());

            if (curModel.ConnectivityList != null && curModel.ConnectivityList.Count != 0)
            {
                connStringBuilder.Append(string.Format("0 BUILD_TOGETHER_CUSTOM_MODEL {0}\r\n", curModel.FileName));
                _connectivityFileWriter.WriteToString(new ConnectivityFile { ConnectivityList = curModel.ConnectivityList }, connStringBuilder);
            }

            if (curModel.ColliderList != null && curModel.ColliderList.Count != 0)
            {
                collStringBuilder.Append(string.Format("0 BUILD_TOGETHER_CUSTOM_MODEL {0}\r\n", curModel.FileName));
                _connectivityFileWriter.WriteToString(new ColliderFile { ColliderList = curModel.ColliderList }, collStringBuilder);
            }
        }

        modelContents = stringBuilder.ToString();
        connContents = connStringBuilder.ToString();
        collContents = collStringBuilder.ToString();
    }

    /// <summary>
    /// Serializes a flexible element: the model itself first, then the models of its direct sub
    /// parts that are generated mesh or string models, each under a "0
    /// BUILD_TOGETHER_FLEXIBLE_MODEL" header. The order matters because ParseFlexibleModelInfo
    /// takes the first block it parses as the main model.
    /// </summary>
    private void GenerateFlexibleModelInfo(LDrawModel flexibleModel, out string modelContents)
    {
        var stringBuilder = new StringBuilder();

        var modelList = new List<LDrawModel>();
        modelList.Add(flexibleModel);
        foreach (var curStep in flexibleModel.Steps)
        {
            foreach (var curPart in curStep.SubParts)
            {
                if (curPart.Model.IsModelForGeneratedMesh || curPart.Model.IsModelForGeneratedString)
                {
                    modelList.Add(curPart.Model);
                }
            }
        }

        foreach (var curModel in modelList)
        {
            stringBuilder.Append(string.Format("0 BUILD_TOGETHER_FLEXIBLE_MODEL {0} {1}\r\n", curModel.FileName,
                curModel.ModelType));
            stringBuilder.Append(curModel.write());
        }

        modelContents = stringBuilder.ToString();
    }

    /// <summary>
    /// Answers a builder's model request with the whole file text, the text of every custom model
    /// the active model uses, and id data for each submodel in file order. The reply goes only to
    /// the requesting connection. The requester's luid map is reset here, which forgets local ids
    /// from any earlier join; GetUID and SetUID on the host need this map before they can translate
    /// that builder's negative ids.
    /// </summary>
    private void OnLoadModel_Host(Collaboration_MessageW msg)
    {
        if (TargetFile == null) return;

        var msgA = new Collaboration_LoadModel();

        msgA.initiatorId = msg.messageA.initiatorId;

        var sortModels = false;
        // The client pairs file.SubModels[i] with modelDatas[i] after parsing this text, so the
        // models are written in their stored order rather than sorted.
        msgA.contents = TargetFile.Write(sortModels);

        // check if there are CustomParts
        var customDerivedModelSet = new HashSet<LDrawModel>();
        // Only parts of the active model, at any depth, are searched for custom models.
        foreach (var curPart in targetFile.ActiveModel.RecursiveSubLDrawPartsSet)
        {
            if (curPart.Model.IsCustomModel)
            {
                var derivedModelSet = ExtractCustomModels(curPart.Model);
                foreach (var curmodel in derivedModelSet)
                {
                    customDerivedModelSet.Add(curmodel);
                }
            }
        }

        if (customDerivedModelSet.Count != 0)
        {
            GenerateCustomModelInfo(customDerivedModelSet, out msgA.customPartsModelContents,
                out msgA.customPartsConnContents, out msgA.customPartsCollContents);
        }

        userIdToluidToguidMap[msg.messageA.initiatorId] = new Dictionary<int, int>();

        // let's assign UID for all models on host side
        msgA.modelDatas = new Collaboration_ModelData[targetFile.SubModels.Count];
        for (var i = 0; i < targetFile.SubModels.Count; i++)
        {
            // isForLoadModel is true: the file text already carries the geometry, so the part data
            // holds ids without embedded custom model text or nested model data.
            msgA.modelDatas[i] = generateModelData(targetFile.SubModels[i], true, true);
        }

        msg.handler.Send(msgA);
    }

    /// <summary>
    /// Reads the three strings built by GenerateCustomModelInfo into the file's custom
    /// dictionaries. Lines are split on '\n' and trimmed, which also drops the '\r'; a header line
    /// starts a new block, and the lines collected so far are parsed when the next header or the
    /// end arrives. File names are lowercased, and a name already present keeps its first entry, so
    /// a repeated custom model is ignored. An unknown path type token makes Enum.Parse throw.
    /// </summary>
    private void ParseCustomModelInfo(LDrawFile file, string modelContents, string connContents, string collContents)
    {
        if (!string.IsNullOrEmpty(modelContents))
        {
            var modelLines = modelContents.Split('\n');
            var linesListForAModel = new List<string>();

            string fileName = null;
            var pathType = LDrawPathLibrary.PathType.None;

            foreach (var curLine in modelLines)
            {
                var trimmedCurLine = curLine.Trim();
                if (trimmedCurLine.StartsWith("0 BUILD_TOGETHER_CUSTOM_MODEL "))
                {
                    if (linesListForAModel.Count != 0)
                    {
                        // let's parse the previous lines
                        var curSubModel = new LDrawModel();
                        curSubModel.IsCustomModelInIO = true;
                        // A block that fails to parse is logged with its source text and not
                        // stored.
                        if (curSubModel.initWithLines(linesListForAModel.ToArray(),
                            new Range(0, linesListForAModel.Count)))
                        {
                            curSubModel.FileName = fileName;
                            curSubModel.ModelType = pathType;
                            curSubModel.isNullModel = false;

                            if (!file.CustomModelDic.ContainsKey(fileName))
                            {
                                file.CustomModelDic[fileName] = curSubModel;
                                file.CustomNameToPathTypeMap[fileName] = pathType;
                            }
                        }
                        else
                        {
                            var srcStr = "";
                            foreach (var curSrcLine in linesListForAModel)
                            {
                                srcStr += curSrcLine + "\r\n";
                            }

                            Debug.Log("Error!!!!\r\n" + srcStr);
                        }

                        linesListForAModel.Clear();
                        // IsParsed is set in both outcomes; a model that failed is not stored
                        // anywhere.
                        curSubModel.IsParsed = true;
                    }

                    var tokens = trimmedCurLine.Substring("0 BUILD_TOGETHER_CUSTOM_MODEL ".Length)
                        .Split(' ');
                    fileName = tokens[0].Trim().ToLower();
                    pathType = (LDrawPathLibrary.PathType) Enum.Parse(typeof(LDrawPathLibrary.PathType),
                        tokens[1].Trim());
                }
                else
                {
                    linesListForAModel.Add(trimmedCurLine);
                }
            }

            // The last block has no header after it, so it is flushed here with the same rules.
            if (linesListForAModel.Count != 0)
            {
                var curSubModel = new LDrawModel();
                curSubModel.IsCustomModelInIO = true;
                if (curSubModel.initWithLines(linesListForAModel.ToArray(), new Range(0, linesListForAModel.Count)))
                {
                    curSubModel.FileName = fileName;
                    curSubModel.ModelType = pathType;
                    curSubModel.isNullModel = false;

                    if (!file.CustomModelDic.ContainsKey(fileName))
                    {
                        file.CustomModelDic[fileName] = curSubModel;
                        file.CustomNameToPathTypeMap[fileName] = pathType;
                    }
                }
                else
                {
                    var srcStr = "";
                    foreach (var curSrcLine in linesListForAModel)
                    {
                        srcStr += curSrcLine + "\r\n";
                    }

                    Debug.Log("Error!!!!\r\n" + srcStr);
                }

                curSubModel.IsParsed = true;
            }
        }

        if (!string.IsNullOrEmpty(connContents))
        {
            var connFileLines = connContents.Split('\n');
            var linesListForAModel = new List<string>();

            string fileName = null;

            // Parses one connectivity block with the injected reader; a block the reader rejects
            // is stored as null under its name unless that name is taken, and the shared line list
            // is cleared for the next block.
            void ParseConnectivityFile(List<string> linesListForAModel)
            {
                ConnectivityFile connFile = null;
                var connData = linesListForAModel.ToArray();
                var readerData = new StringReaderData(1, connData, 0);
                PhysicsFile physicsFile;
                if (_connectivityFileReader.TryReadFile(readerData, out physicsFile))
                    connFile = physicsFile as ConnectivityFile;

                if (!file.CustomConnectivityDic.ContainsKey(fileName))
                    file.CustomConnectivityDic[fileName] = connFile;

                linesListForAModel.Clear();
            }

            foreach (var curLine in connFileLines)
            {
                var trimmedCurLine = curLine.Trim();
                if (trimmedCurLine.StartsWith("0 BUILD_TOGETHER_CUSTOM_MODEL "))
                {
                    if (linesListForAModel.Count != 0) ParseConnectivityFile(linesListForAModel);

                    // Connectivity headers carry only the file name, and exactly four trailing
                    // characters are replaced by ".conn": "brick.ldr" becomes "brick.conn".
                    fileName = trimmedCurLine.Substring("0 BUILD_TOGETHER_CUSTOM_MODEL ".Length)
                        .ToLower();
                    fileName = fileName.Substring(0, fileName.Length - ".ldr".Length) + ".conn";
                }
                else
                {
                    linesListForAModel.Add(trimmedCurLine);
                }
            }

            if (linesListForAModel.Count != 0) ParseConnectivityFile(linesListForAModel);
        }

        if (!string.IsNullOrEmpty(collContents))
        {
            var collFileLines = collContents.Split('\n');
            var linesListForAModel = new List<string>();

            string fileName = null;

            // Same as the connectivity block parser, using the collider reader and
            // CustomColliderDic.
            void ParseColliderFile(List<string> linesListForAModel)
            {
                ColliderFile collFile = null;
                var collData = linesListForAModel.ToArray();
                var readerData = new StringReaderData(1, collData, 0);
                PhysicsFile physicsFile;
                if (_colliderFileReader.TryReadFile(readerData, out physicsFile))
                    collFile = physicsFile as ColliderFile;

                if (!file.CustomColliderDic.ContainsKey(fileName))
                    file.CustomColliderDic[fileName] = collFile;

                linesListForAModel.Clear();
            }

            foreach (var curLine in collFileLines)
            {
                var trimmedCurLine = curLine.Trim();
                if (trimmedCurLine.StartsWith("0 BUILD_TOGETHER_CUSTOM_MODEL "))
                {
                    if (linesListForAModel.Count != 0) ParseColliderFile(linesListForAModel);

                    fileName = trimmedCurLine.Substring("0 BUILD_TOGETHER_CUSTOM_MODEL ".Length)
                        .ToLower();
                    // Same naming rule with ".col": "brick.ldr" becomes "brick.col".
                    fileName = fileName.Substring(0, fileName.Length - ".ldr".Length) + ".col";
                }
                else
                {
                    linesListForAModel.Add(trimmedCurLine);
                }
            }

            if (linesListForAModel.Count != 0) ParseColliderFile(linesListForAModel);
        }
    }

    /// <summary>
    /// Rebuilds a flexible element from GenerateFlexibleModelInfo text. The first block that parses
    /// becomes the main model; later blocks are marked as generated string models when the main
    /// model's part mapping gives String as its flexible type. Each parsed block is passed to
    /// file.ReplaceSubModel, and afterwards every submodel of the file whose isSubModel is false is
    /// optimized, which covers the generated models but not the main one. Returns the main model.
    /// </summary>
    private LDrawModel ParseFlexibleModelInfo(LDrawFile file, string modelContents)
    {
        LDrawModel mainSubModel = null;

        if (!string.IsNullOrEmpty(modelContents))
        {
            var modelLines = modelContents.Split('\n');
            var linesListForAModel = new List<string>();

            foreach (var curLine in modelLines)
            {
                var trimmedCurLine = curLine.Trim();
                if (trimmedCurLine.StartsWith("0 BUILD_TOGETHER_FLEXIBLE_MODEL "))
                {
                    if (linesListForAModel.Count != 0)
                    {
                        // let's parse the previous lines
                        var curSubModel = new LDrawModel();
                        if (curSubModel.initWithLines(linesListForAModel.ToArray(),
                            new Range(0, linesListForAModel.Count)))
                        {
                            // Blocks arrive in GenerateFlexibleModelInfo order, so the first
                            // parsed one is the element itself.
                            if (mainSubModel == null)
                            {
                                mainSubModel = curSubModel;
                            }
                            curSubModel.ModelType = LDrawPathLibrary.PathType.None;
                            if (curSubModel != mainSubModel)
                            {
                                var type = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(mainSubModel.OriginalFilename).flexiblePartType;
                                curSubModel.IsModelForGeneratedString = type == FlexiblePartType.String;
                            }
                        
                            curSubModel.isNullModel = false;

                            file.ReplaceSubModel(curSubModel, true);
                        }
                        else
                        {
                            var srcStr = "";
                            foreach (var curSrcLine in linesListForAModel)
                            {
                                srcStr += curSrcLine + "\r\n";
                            }

                            Debug.Log("Error!!!!\r\n" + srcStr);
                        }

                        linesListForAModel.Clear();
                        
                        curSubModel.IsParsed = true;
                        // Cleared for every block, the main one included; the main model gets it
                        // back after the loop so the optimize pass skips it.
                        curSubModel.isSubModel = false;
                    }

                    var tokens = trimmedCurLine.Substring("0 BUILD_TOGETHER_FLEXIBLE_MODEL ".Length)
                        .Split(' ');
                    var fileName = tokens[0].Trim().ToLower();
                }
                else
                {
                    linesListForAModel.Add(trimmedCurLine);
                }
            }

            if (linesListForAModel.Count != 0)
            {
                var curSubModel = new LDrawModel();
                if (curSubModel.initWithLines(linesListForAModel.ToArray(), new Range(0, linesListForAModel.Count)))
                {
                    if (mainSubModel == null)
                    {
                        mainSubModel = curSubModel;
                    }

                    curSubModel.ModelType = LDrawPathLibrary.PathType.None;
                    if (curSubModel != mainSubModel)
                    {
                        var type = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(mainSubModel.OriginalFilename).flexiblePartType;
                        curSubModel.IsModelForGeneratedString = type == FlexiblePartType.String;
                    }
                    
                    curSubModel.isNullModel = false;

                    file.ReplaceSubModel(curSubModel, true);
                }
                else
                {
                    var srcStr = "";
                    foreach (var curSrcLine in linesListForAModel)
                    {
                        srcStr += curSrcLine + "\r\n";
                    }

                    Debug.Log("Error!!!!\r\n" + srcStr);
                }

                curSubModel.IsParsed = true;
                curSubModel.isSubModel = false;
            }
        }

        mainSubModel.isSubModel = true;
        
        foreach (var curSubModel in file.SubModels)
        {
            if (!curSubModel.isSubModel)
                curSubModel.optimize(true);
        }

        return mainSubModel;
    }

    // LoadModel
    private IEnumerator OnLoadModel_Client(Collaboration_MessageW msgA)
    {
        // Only the builder that asked loads the reply; for anyone else this returns null, which
        // HandleMessage_CO treats as no work. Setting isOnLoadingModel here stops the queue from
        // draining until LoadModel_ClientCO clears it.
        if (msgA.messageA.initiatorId != myId)
        {
            //do nothing;
            return null;
        }

        isOnLoadingModel = true;
        return LoadModel_ClientCO(msgA.messageA as Collaboration_LoadModel);
    }

    /// <summary>
    /// Builds the host's file in stages. The new file's empty custom dictionaries are handed to the
    /// model library, the physics databases and the path library, then filled by
    /// ParseCustomModelInfo; the coroutine waits a frame at a time until every custom model reports
    /// IsFullyLoaded, only then parses the main text, waits for the active model and opens the
    /// file. Each wait also ends when the connection drops, and loading then continues with
    /// whatever is there.
    /// </summary>
    private IEnumerator LoadModel_ClientCO(Collaboration_LoadModel msg)
    {
        // Old host-to-local translations belong to the previous session's file.
        _guidToluidMap.Clear();

        ModelLibrary.Instance.clearSubModelLibrary();
        var file = new LDrawFile();
        ModelLibrary.Instance.LoadedCustomLDrawModels = file.CustomModelDic;

        _connectivityDatabaseService.UpdateLoadedFileCustomPhysics(file.CustomConnectivityDic);
        _colliderDatabaseService.UpdateLoadedFileCustomPhysics(file.CustomColliderDic);
        
        LDrawPathLibrary.Instance.customNameToPathTypeMap = file.CustomNameToPathTypeMap;
        
        ParseCustomModelInfo(file, msg.customPartsModelContents, msg.customPartsConnContents,
            msg.customPartsCollContents);

        var isFullyLoaded = true;
        do
        {
            isFullyLoaded = true;
            foreach (var curModel in ModelLibrary.Instance.LoadedCustomLDrawModels.Values)
            {
                if (!curModel.IsFullyLoaded)
                {
                    isFullyLoaded = false;
                    break;
                }
            }

            if (isFullyLoaded) break;

            yield return null;
        } while (isConnected);


        file.initWithLines(msg.contents.Split('\n'));
      
        do
        {
            if (file.ActiveModel.IsFullyLoaded)
            {
                break;
            }

            yield return null;
        } while (isConnected);
        
        // Assigned to the field, not the property, so the setter neither clears the maps nor gives
        // the file new local ids; the host's ids are applied below instead.
        targetFile = file;
        file.FilePath = file.ActiveModel.FileName;
        BelleMex.Instance.openModelByLDrawFile(file);

        // Pairs by index with the host's modelDatas; ApplyUid in turn pairs steps and parts by
        // position, so the parsed file must match the host's structure and order.
        for (var i = 0; i < file.SubModels.Count; i++)
        {
            ApplyUid(msg.initiatorId, file.SubModels[i], msg.modelDatas[i]);
        }

        // Lets HandleMessage_CO resume the queued edits, which now resolve against the ids just
        // applied.
        isOnLoadingModel = false;
    }

    /// <summary>
    /// Fills three flat lists, in breadth-first order, with the ids of the target file's models,
    /// steps and parts, writing -1 for any object without an id. Models of parts rendered as
    /// submodels are queued again, so a model reachable from several places is listed each time it
    /// is reached.
    /// </summary>
    private void extractGUIDForTargetFile(List<int> modelGUIDList, List<int> stepGUIDList, List<int> partGUIDList)
    {
        if (TargetFile == null) return;
        int guid;
        var queue = new Queue<LDrawModel>();
        foreach (var subModel in TargetFile.SubModels)
        {
            queue.Enqueue(subModel);
        }

        while (queue.Count != 0)
        {
            var curModel = queue.Dequeue();

            if (!ldrawModelToUIDMap.TryGetValue(curModel, out guid)) guid = -1;
            modelGUIDList.Add(guid);

            foreach (var curStep in curModel.Steps)
            {
                if (!ldrawStepToUIDMap.TryGetValue(curStep, out guid)) guid = -1;
                stepGUIDList.Add(guid);

                foreach (var primitive in curStep.SubPrimitives)
                {
                    if (primitive is LDrawPart)
                    {
                        if (!ldrawPartToUIDMap.TryGetValue(primitive as LDrawPart, out guid)) guid = -1;
                        partGUIDList.Add(guid);

                        if ((primitive as LDrawPart).Model.IsRenderedAsSubModel)
                            queue.Enqueue((primitive as LDrawPart).Model);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Translates an id received from fromUserId into this side's key. On the host a positive id is
    /// already a host id and passes through, while a negative one is looked up in that sender's
    /// luid map. On a client every id goes through _guidToluidMap, where host ids map to themselves
    /// or, for this builder's own objects, to their original negative id. luid is 0 when the lookup
    /// fails. Example: the host gave builder A's part -3 the id 42; the host maps (A, -3) to 42, A
    /// maps 42 to -3 and others map 42 to 42.
    /// </summary>
    private bool GetUID(string fromUserId, int uid, out int luid)
    {
        luid = 0;
        if (mIsServer)
        {
            if (uid > 0)
            {
                luid = uid;
                return true;
            }

            Dictionary<int, int> luidUidDic;
            if (userIdToluidToguidMap.TryGetValue(fromUserId, out luidUidDic))
                if (luidUidDic.TryGetValue(uid, out luid))
                    return true;
        }
        else
        {
            if (_guidToluidMap.TryGetValue(uid, out luid)) return true;
            return false;
        }

        return false;
    }

    /// <summary>
    /// Records a translation for GetUID. On the host it stores sender luid to host uid, only for
    /// non-positive luids and only if the sender's map exists, which OnLoadModel_Host creates. On a
    /// client, a message this builder started with a non-zero luid maps the host uid back to the
    /// local id; anything else maps the host uid to itself.
    /// </summary>
    private void SetUID(string initiatorId, int luid, int uid)
    {
        if (mIsServer)
        {
            if (luid > 0) return;

            Dictionary<int, int> luidUidDic;
            if (userIdToluidToguidMap.TryGetValue(initiatorId, out luidUidDic))
                luidUidDic[luid] = uid;
        }
        else
        {
            if (initiatorId == myId && luid != 0)
            {
                _guidToluidMap[uid] = luid;
                return;
            }

            _guidToluidMap[uid] = uid;
        }
    }

    // OnAddBricks
    private IEnumerator OnAddBricks(Collaboration_MessageW msga)
    {
        // The On... wrappers cast the payload and return the coroutine unstarted; HandleMessage_CO
        // steps through it itself.
        var messageA = msga.messageA as Collaboration_AddBricks;

        return OnAddBricks_CO(messageA);
    }

    /// <summary>
    /// Applies an AddBricks message. The host first rejects the whole message when any part's
    /// parent step is unknown or detached, broadcasting it with state -1 so the initiator undoes
    /// its local add. The initiator, on the accepted echo, finds each part by its own negative id
    /// and records the host ids. Every other side resolves the parent step, reuses or creates the
    /// part, waits for its model, adds it and rewrites the entry with translated ids; the host then
    /// rebroadcasts the rewritten message.
    /// </summary>
    private IEnumerator OnAddBricks_CO(Collaboration_AddBricks msg)
    {
        if (mIsServer && !canInsertBricks(msg.initiatorId, msg.parts))
        {
            msg.state = -1;
            _server.sendToAll(msg);
            yield break;
        }

        if (msg.initiatorId == myId)
        {
            if (msg.state == -1)
            {
                OkayWindow.Instantiate("Fail to add bricks (Someone have removed the step)", "Fail to Add Bricks");
                UndoAction(msg);
            }
            else
            {
                for (var i = 0; i < msg.parts.Length; i++)
                {
                    // parts[i].luid is the negative id this builder gave the part in
                    // generatePartUid, copied there by the host's ApplyUid.
                    var part = uidToLDrawPartMap[msg.parts[i].luid];
                    ApplyUid(msg.initiatorId, part, msg.parts[i]);
                }
            }
        }
        else
        {
            var partCount = 0;
            while (partCount < msg.parts.Length)
            {
                var partData = msg.parts[partCount];
                var parentStepUID = 0;

                // A part whose parent step cannot be translated is skipped and left unchanged in
                // the message.
                if (!GetUID(msg.initiatorId, partData.parentStepUid, out parentStepUID))
                {
                    Debug.Log(string.Format("Error: {0} is not existing.", partData.parentStepUid));
                    ++partCount;
                    continue;
                }

                int partUID;
                LDrawPart part;
                // A known id reuses the existing part, which is updated in place; the Contains
                // check further down then keeps it from being added to its step a second time.
                if (GetUID(msg.initiatorId, partData.uid, out partUID))
                {
                    part = uidToLDrawPartMap[partUID];
                }
                else
                {
                    part = new LDrawPart();
                    part.PartName = partData.partName;
                }
                
                part.ParentStep = uidToLDrawStepMap[parentStepUID];
                part.ColorCode = partData.colorCode;
                part.TransformMatrix = partData.transformMatrix.getMatrix4x4();
                // Cleared so one of the three branches below picks the model: embedded custom
                // model text, embedded submodel data, or a library part by name.
                part.Model = null;

                var modelUID = 0;

                // Custom text is present only when the sender's generatePartData found the model
                // without an id.
                if (partData.IsCustomPart && !string.IsNullOrEmpty(partData.customModelContents))
                {
                    // add custom model
                    yield return StartCoroutine(AddCustomModel_CO(partData));
                    part.Model = ModelLibrary.Instance.getModelForFileName(part.PartName, false);
                    
                    Debug.Log(part.PartName + ", IsParsed: " + part.Model.IsParsed);
                }
                else if (partData.isSubModel && partData.modelDataInBytes != null)
                {
                    var modelData = partData.getModelData();

                    LDrawModel model;
                    // A submodel the receiver already has by id is linked and added to the target
                    // file again, with the second argument false when the target file is not the
                    // loaded one; an unknown one is built from the embedded data by
                    // AddNewModel_CO.
                    if (GetUID(msg.initiatorId, modelData.uid, out modelUID) &&
                        uidToLDrawModelMap.TryGetValue(modelUID, out model))
                    {
                        part.Model = model;
                        if (targetFile == _loadedFileService.LoadedFile)
                            targetFile.AddSubModel(model);
                        else
                            targetFile.AddSubModel(model, false);
                    }
                    else
                    {
                        yield return StartCoroutine(AddNewModel_CO(part, partData));
                    }
                }
                else
                {
                    // Library parts load asynchronously; the loop polls once per frame and stops
                    // early on disconnect.
                    while (!ModelLibrary.Instance.IsModelOptimized(part.PartName))
                    {
                        yield return null;
                        if (!isConnected) break;
                    }

                    part.Model = ModelLibrary.Instance.getModelForFileName(part.PartName, false);
                }

                // Waits for geometry and physics, and for modified flexible or assembly bricks
                // also for the original model's optimization, before the brick is added.
                while (!ModelLibrary.Instance.IsModelOptimized(part.PartName) || 
                       !part.Model.IsFullyLoadedWithPhysicalInfo || 
                       (part.Model.IsModifiedFlexibleOrAssemblyBrick && !ModelLibrary.Instance.IsModelOptimized(part.Model.OriginalFilename)))
                {
                    if (!isConnected) break;
                    yield return null;
                }

                if (!part.ParentStep.SubPrimitives.Contains(part))
                {
                    BelleMex.Instance.addBrick(targetFile, part.ParentStep, part);
                }

                // Replaces the entry with translated ids, so the rebroadcast below carries host
                // ids every receiver can map.
                msg.parts[partCount] = ApplyUid(msg.initiatorId, part, partData);

                ++partCount;
            }

            if (mIsServer) _server.sendToAll(msg);
        }
    }

    /// <summary>
    /// Adds the custom model text carried by a part to the target file, keyed by part name, then
    /// waits until every custom model of the file reports loaded or the connection drops. A name
    /// already present skips both the parse and the wait.
    /// </summary>
    private IEnumerator AddCustomModel_CO(Collaboration_PartData partData)
    {
        // add custom model
        if (targetFile.CustomModelDic.ContainsKey(partData.partName))
        {
            yield break;
        }

        ParseCustomModelInfo(targetFile, partData.customModelContents, partData.customConnectivityContents,
            partData.customColliderContents);

        var isFullyLoaded = true;
        do
        {
            isFullyLoaded = true;
            foreach (var curModel in targetFile.CustomModelDic.Values)
            {
                if (!curModel.IsFullyLoaded)
                {
                    isFullyLoaded = false;
                    break;
                }
            }

            if (isFullyLoaded) break;

            yield return null;
        } while (isConnected);
    }

    /// <summary>
    /// Builds a submodel tree from the nested model data of a received part, breadth-first,
    /// creating each model with its steps and parts; nested submodel parts are queued and linked by
    /// name once all models exist. Name clashes are settled per role: the host gives the incoming
    /// model a name from NewSubModelName and later rewrites part names and part data to it, while a
    /// client keeps the incoming name and renames its own existing model instead. Custom and
    /// library sub parts get their models as in OnAddBricks_CO.
    /// </summary>
    private IEnumerator AddNewModel_CO(LDrawPart part, Collaboration_PartData partData)
    {
        // add new model
        var modelData = partData.getModelData();

        var newPartNameDic = new Dictionary<string, string>();

        var newModelList = new List<LDrawModel>();
        var subModelPartSet = new HashSet<LDrawPart>();
        var subModelPartDataList = new List<Collaboration_PartData>();
        var waitingQueue = new Queue<Collaboration_ModelData>();
        waitingQueue.Enqueue(modelData);

        while (waitingQueue.Count != 0)
        {
            modelData = waitingQueue.Dequeue();

            var model = new LDrawModel();

            // newPartNameDic maps the clashing name to its replacement; Add throws if the same
            // name clashes twice within one message.
            if (targetFile.GetSubModelForModelFileName(modelData.modelFileName) != null)
            {
                var newFilename = targetFile.NewSubModelName(modelData.modelFileName);
                newPartNameDic.Add(modelData.modelFileName, newFilename);
                // Only the host renames the data, so its rebroadcast carries the new name to
                // clients.
                if (mIsServer) modelData.modelFileName = newFilename;
            }

            model.FileName = modelData.modelFileName;
            model.OriginalFilename = modelData.originalFileName;
            model.ModelName = modelData.modelFileName;
            model.Description = modelData.modelFileName;
            model.IsSubModel = true;
            model.IsParsed = true;

            newModelList.Add(model);

            for (var j = 0; j < modelData.steps.Length; j++)
            {
                var stepData = modelData.steps[j];

                var step = new LDrawStep();
                model.addStep(step);

                for (var k = 0; k < stepData.subParts.Length; k++)
                {
                    var subPartData = stepData.subParts[k];

                    var subPart = new LDrawPart();
                    step.addSubPrimitive(subPart);
                    subPart.PartName = subPartData.partName;
                    subPart.ColorCode = subPartData.colorCode;
                    subPart.TransformMatrix = subPartData.transformMatrix.getMatrix4x4();

                    if (subPartData.isSubModel)
                    {
                        subModelPartSet.Add(subPart);
                        subModelPartDataList.Add(subPartData);
                        waitingQueue.Enqueue(subPartData.getModelData());
                    }
                    else if (subPartData.IsCustomPart && subPartData.customModelContents != null)
                    {
                        yield return StartCoroutine(AddCustomModel_CO(subPartData));

                        subPart.Model = ModelLibrary.Instance.getModelForFileName(subPart.PartName, false);
                    }
                    else
                    {
                        while (!ModelLibrary.Instance.IsModelOptimized(subPartData.partName))
                        {
                            yield return null;
                            if (!isConnected) break;
                        }

                        subPart.Model = ModelLibrary.Instance.getModelForFileName(subPart.PartName, false);
                    }
                }
            }
        }

        for (var i = 0; i < newModelList.Count; i++)
        {
            // On a client the incoming model still has the clashing name, so the existing local
            // model is renamed to the recorded name before the new one is added.
            if (!mIsServer)
            {
                var originModel = targetFile.GetSubModelForModelFileName(newModelList[i].FileName);
                if (originModel != null)
                    BelleMexWrapper.Instance.renameModel(originModel, newPartNameDic[originModel.FileName], false);
            }

            if (targetFile == _loadedFileService.LoadedFile)
                targetFile.AddSubModel(newModelList[i]);
            else
                targetFile.AddSubModel(newModelList[i], false);
        }

        foreach (var subPart in subModelPartSet)
        {
            if (mIsServer)
            {
                if (newPartNameDic.ContainsKey(subPart.PartName)) subPart.PartName = newPartNameDic[subPart.PartName];
            }

            subPart.Model = targetFile.GetSubModelForModelFileName(subPart.PartName);
        }

        for (var i = 0; i < subModelPartDataList.Count; i++)
        {
            var subPartData = subModelPartDataList[i];
            if (mIsServer)
            {
                if (newPartNameDic.ContainsKey(subPartData.partName))
                    subPartData.partName = newPartNameDic[subPartData.partName];
            }
        }

        if (mIsServer)
        {
            if (newPartNameDic.ContainsKey(part.PartName))
                partData.partName = part.PartName = newPartNameDic[part.PartName];
        }

        // The first model created is the root of the received tree.
        part.Model = newModelList[0];
        partData.setModelData(modelData);
    }

    // OnDeleteBricks
    private IEnumerator OnDeleteBricks(Collaboration_MessageW msgA)
    {
        var messageA = msgA.messageA as Collaboration_DeleteBricks;

        return OnDeleteBricks_CO(messageA);
    }

    /// <summary>
    /// Applies a DeleteBricks message. A refused echo makes the initiator undo its local delete and
    /// stop. Otherwise ids are translated in place, and the host refuses removal of any part inside
    /// another builder's edit lock and broadcasts the refusal. Receivers other than the initiator
    /// then remove those parts still attached to a step; the initiator had already removed them
    /// locally.
    /// </summary>
    private IEnumerator OnDeleteBricks_CO(Collaboration_DeleteBricks msg)
    {
        if (msg.initiatorId == myId && msg.state == -1)
        {
            UndoAction(msg);
            OkayWindow.Instantiate("Fail to delete the bricks (Someone is editing them)", "Fail to Delete the Bricks");
            yield break;
        }
        
        var partUid = 0;
        // The first pass only logs ids that do not translate; the second writes the translations,
        // leaving 0 for unknown ones.
        foreach (var curUid in msg.uid)
        {
            if (!GetUID(msg.initiatorId, curUid, out partUid))
            {
                Debug.Log(string.Format("Error: {0} is not existing.", curUid));
            }
        }

        for (var i = 0; i < msg.uid.Length; i++)
        {
            GetUID(msg.initiatorId, msg.uid[i], out partUid);
            msg.uid[i] = partUid;
        }

        if (mIsServer && !canRemovePartGUIDs(msg.uid))
        {
            msg.state = -1;
            _server.sendToAll(msg);
            yield break;
        }

        var partList = new List<LDrawPart>();

        for (var i = 0; i < msg.uid.Length; i++)
        {
            if (uidToLDrawPartMap.ContainsKey(msg.uid[i]))
            {
                var part = uidToLDrawPartMap[msg.uid[i]];
                // Parts no longer attached to their step are left out of the removal.
                if (part.ParentStep != null && part.ParentStep.SubPrimitives.Contains(part))
                {
                    partList.Add(part);
                }
            }
        }

        if (msg.initiatorId != myId)
        {
            BelleMex.Instance.removeBricks(targetFile, partList);
        }

        if (mIsServer)
        {
            _server.sendToAll(msg);
        }
    }

    // OnInsertBrick
    private IEnumerator OnInsertBrick(Collaboration_MessageW msgW)
    {
        var msgA = msgW.messageA as Collaboration_InsertBrick;

        return OnInsertBrick_CO(msgA);
    }

    /// <summary>
    /// Like OnAddBricks_CO for a single part placed at msg.index in its step. The host checks that
    /// the parent step still has a model before inserting, and the wait for physics data runs only
    /// in the library branch.
    /// </summary>
    private IEnumerator OnInsertBrick_CO(Collaboration_InsertBrick msg)
    {
        var partData = msg.part;

        if (msg.initiatorId == myId)
        {
            if (msg.state == -1)
            {
                OkayWindow.Instantiate("Fail to add bricks (Someone have removed the step)", "Fail to Add Bricks");
                UndoAction(msg);
            }
            else
            {
                var part = uidToLDrawPartMap[partData.luid];
                ApplyUid(msg.initiatorId, part, partData);
            }
        }
        else
        {
            var parentStepUID = 0;
            // An unknown parent step ends the handler without any reply to the initiator.
            if (isConnected && !GetUID(msg.initiatorId, msg.part.parentStepUid, out parentStepUID))
            {
                Debug.Log(string.Format("Error: {0} is not existing.", msg.part.parentStepUid));
                yield break;
            }

            if (mIsServer && !canInsertBrick(msg.initiatorId, msg.part))
            {
                msg.state = -1;
                _server.sendToAll(msg);
                yield break;
            }

            if(!isConnected)
                yield break;

            int partUID;
            LDrawPart part;
            if (GetUID(msg.initiatorId, partData.uid, out partUID))
            {
                part = uidToLDrawPartMap[partUID];
            }
            else
            {
                part = new LDrawPart();
                part.PartName = partData.partName;
            }

            part.ColorCode = partData.colorCode;
            part.TransformMatrix = partData.transformMatrix.getMatrix4x4();
            part.Model = null;

            var modelUID = 0;

            if (partData.IsCustomPart && !string.IsNullOrEmpty(partData.customModelContents))
            {
                // add custom model
                yield return StartCoroutine(AddCustomModel_CO(partData));
                
                part.Model = ModelLibrary.Instance.getModelForFileName(part.PartName, false);
                Debug.Log(part.PartName + ", IsParsed: " + part.Model.IsParsed);
            }
            else if (partData.isSubModel && partData.modelDataInBytes != null)
            {
                var modelData = partData.getModelData();
                if(!GetUID(msg.initiatorId, modelData.uid, out modelUID))
                {
                    modelUID = modelData.uid;
                }
                LDrawModel model;
                if (GetUID(msg.initiatorId, modelData.uid, out modelUID) && uidToLDrawModelMap.TryGetValue(modelUID, out model))
                {
                    part.Model = model;
                    if (targetFile == _loadedFileService.LoadedFile)
                        targetFile.AddSubModel(model);
                    else
                        targetFile.AddSubModel(model, false);
                }
                else
                {
                    yield return StartCoroutine(AddNewModel_CO(part, partData));
                }
            }
            else
            {
                while (!ModelLibrary.Instance.IsModelOptimized(part.PartName))
                {
                    if (!isConnected) break;
                    yield return null;
                }

                part.Model = ModelLibrary.Instance.getModelForFileName(part.PartName, false);

                while (!ModelLibrary.Instance.IsModelOptimized(part.PartName) ||
                       !part.Model.IsFullyLoadedWithPhysicalInfo ||
                       (part.Model.IsModifiedFlexibleOrAssemblyBrick && !ModelLibrary.Instance.IsModelOptimized(part.Model.OriginalFilename)))
                {
                    if (!isConnected) break;
                    yield return null;
                }
            }

            LDrawStep step = uidToLDrawStepMap[parentStepUID];
            if (!step.SubPrimitives.Contains(part))
            {
                // msg.index is the position the initiator read from SubPrimitives in insertBrick.
                BelleMex.Instance.insertBrick(targetFile, step, part, msg.index);
            }

            msg.part = ApplyUid(msg.initiatorId, part, partData);

            if (mIsServer) _server.sendToAll(msg);
        }
    }

    // OnInsertStep
    private IEnumerator OnInsertStep(Collaboration_MessageW msgW)
    {
        var msgA = msgW.messageA as Collaboration_InsertStep;

        return OnInsertStep_CO(msgA);
    }

    /// <summary>
    /// A new step arrives with the sender's id in uid. The host inserts it, issues a host id,
    /// records the sender's id and rewrites the message as luid = sender id, uid = host id before
    /// broadcasting; other clients insert and register the step under the translated id, and the
    /// initiator only records host id to its own negative id. Example: builder A sends step -7, the
    /// host assigns 15 and sends luid -7, uid 15, and A maps 15 to -7.
    /// </summary>
    private IEnumerator OnInsertStep_CO(Collaboration_InsertStep msg)
    {
        if (msg.initiatorId == myId)
        {
            // The step already exists locally under msg.luid; only the translation is added, so
            // later messages naming the host id resolve to it.
            _guidToluidMap[msg.uid] = msg.luid;
        }
        else
        {
            var parentModelUID = 0;

            if (isConnected && !GetUID(msg.initiatorId, msg.parentModelUid, out parentModelUID))
            {
                Debug.Log(string.Format("Error: {0} is not existing.", msg.parentModelUid));
                yield break;
            }

            if(!isConnected)
                yield break;

            LDrawStep step = null;
            int stepUID;
            
            if (GetUID(msg.initiatorId, msg.uid, out stepUID))
            {
                step = uidToLDrawStepMap[stepUID];
            }
            else
            {
                step = new LDrawStep();
            }

            step.ParentModel = uidToLDrawModelMap[parentModelUID];
            BelleMex.Instance.insertStep(targetFile, step.ParentModel, msg.index, step);
            
            if (mIsServer)
            {
                // Returns the step's existing id if it has one, otherwise a new positive id.
                var newStepUID = generateStepUid(step, mIsServer);

                SetUID(msg.initiatorId, msg.uid, newStepUID);

                msg.luid = msg.uid;
                msg.uid = newStepUID;
                GetUID(msg.initiatorId, msg.parentModelUid, out msg.parentModelUid);

                _server.sendToAll(msg);
            }
            else
            {
                // A failed lookup means the step is new to this client; its host id becomes the
                // local key.
                if(!GetUID(msg.initiatorId, msg.uid, out stepUID))
                {
                    stepUID = msg.uid;
                }
                ldrawStepToUIDMap[step] = stepUID;
                uidToLDrawStepMap[stepUID] = step;

                SetUID(msg.initiatorId, msg.luid, msg.uid);
            }
        }

        yield break;
    }

    // OnDeleteSteps
    private IEnumerator OnDeleteSteps(Collaboration_MessageW msgW)
    {
        var msgA = msgW.messageA as Collaboration_DeleteSteps;

        return OnDeleteSteps_CO(msgA);
    }

    /// <summary>
    /// Removes the listed steps on every side except the initiator, which removed them locally
    /// already; unknown ids are logged and skipped, and translated ids are written back so the
    /// host's relay carries host ids.
    /// </summary>
    private IEnumerator OnDeleteSteps_CO(Collaboration_DeleteSteps msg)
    {
        if (msg.initiatorId == myId)
            yield break;
        var steps = new HashSet<LDrawStep>();

        for (var i = 0; i < msg.uids.Length; i++)
        {
            var stepUID = 0;

            if (isConnected && !GetUID(msg.initiatorId, msg.uids[i], out stepUID))
            {
                Debug.Log(string.Format("Error: {0} is not existing.", msg.uids[i]));
                continue;
            }

            if (!isConnected)
                yield break;

            msg.uids[i] = stepUID;

            var step = uidToLDrawStepMap[stepUID];
            steps.Add(step);
        }

        BelleMex.Instance.removeSteps(targetFile, steps);

        if (mIsServer) _server.sendToAll(msg);
    }


    /// <summary>
    /// Only sets a flag; Update does the disconnect handling on the main thread.
    /// </summary>
    public void OnDisconnected_Client(CollaborationClientHandler handler)
    {
        Debug.Log("Disconnected from server");
        changeToDisconnected = true;
    }

    /// <summary>
    /// Runs once the client connection is up: seeds the rosters with this builder alone, announces
    /// the join, requests the model and starts the message loop. The join and the model request are
    /// sent in that order before any reply is processed.
    /// </summary>
    public void OnConnectedToHost()
    {
        _builderNameToIdDic.Clear();
        _builderNameToIdDic.Add(PriviNexLoginService.Instance.LoggedInUser?.Username, myId);

        idToBuilderNameDic.Clear();
        idToBuilderNameDic.Add(myId, PriviNexLoginService.Instance.LoggedInUser?.Username);

        selectingBricksByBuilders.Clear();
        selectingBricksByBuilders.Add(myId, new List<LDrawPart>());

        joinToHost();
        loadModelFromHost();

        MessageHanlder = HandleMessage_CO();
        StartCoroutine(MessageHanlder);
        
        if (onConnectionStateChanged != null) onConnectionStateChanged();
    }

    // OnJoinABuilder
    private void OnJoinABuilder(Collaboration_MessageW msgA)
    {
        // On the host, records the joining builder in both maps, replacing the entry of any
        // earlier id under the same builder name, resets that builder's selection list and sends
        // the full roster to everyone as parallel arrays of ids and names. Clients rebuild their
        // maps from those arrays. Either way onJoinOrLeaveBuilder fires afterwards.
        var messageA = (msgA.messageA as Collaboration_JoinABuilder);

        if (mIsServer)
        {
            EventTrackingHelper.Instance.ReportBuildTogetherHost($"Joined a Builder: {messageA.builderName}");
            // A rejoining name under a new id drops the old id from idToBuilderNameDic, so the
            // roster does not list the builder twice.
            if (_builderNameToIdDic.ContainsKey(messageA.builderName))
            {
                idToBuilderNameDic.Remove(_builderNameToIdDic[messageA.builderName]);
                _builderNameToIdDic[messageA.builderName] = messageA.initiatorId;
            }
            else
            {
                _builderNameToIdDic.Add(messageA.builderName, messageA.initiatorId);
            }

            if (!idToBuilderNameDic.ContainsKey(messageA.initiatorId))
            {
                idToBuilderNameDic.Add(messageA.initiatorId, messageA.builderName);
                selectingBricksByBuilders[messageA.initiatorId] = new List<LDrawPart>();
            }
            else
            {
                idToBuilderNameDic[messageA.initiatorId] = messageA.builderName;
                selectingBricksByBuilders[messageA.initiatorId].Clear();
            }

            messageA.clientId = new string[idToBuilderNameDic.Count];
            messageA.builderNameArray = new string[idToBuilderNameDic.Count];
            var count = 0;
            foreach (var curKey in idToBuilderNameDic.Keys)
            {
                messageA.clientId[count] = curKey;
                messageA.builderNameArray[count] = idToBuilderNameDic[curKey];
                ++count;
            }

            _server.sendToAll(messageA);

        }
        else
        {
            // clientId[i] and builderNameArray[i] describe the same builder; the host filled both
            // from one enumeration.
            for (var i = 0; i < messageA.clientId.Length; i++)
            {
                if (_builderNameToIdDic.ContainsKey(messageA.builderNameArray[i]))
                {
                    idToBuilderNameDic.Remove(_builderNameToIdDic[messageA.builderNameArray[i]]);
                }

                if (!idToBuilderNameDic.ContainsKey(messageA.clientId[i]))
                {
                    idToBuilderNameDic.Add(messageA.clientId[i], messageA.builderNameArray[i]);
                }
                else
                {
                    idToBuilderNameDic[messageA.clientId[i]] = messageA.builderNameArray[i];
                }

                if (!selectingBricksByBuilders.ContainsKey(messageA.clientId[i]))
                {
                    selectingBricksByBuilders.Add(messageA.clientId[i], new List<LDrawPart>());
                }
                else
                {
                    selectingBricksByBuilders[messageA.clientId[i]].Clear();
                }
            }
        }

        if (onJoinOrLeaveBuilder != null) onJoinOrLeaveBuilder();
    }

    // OnLeaveABuilder
    private void OnLeaveABuilder(Collaboration_MessageW msgW)
    {
        // The host removes the sender itself, because a leaving client names itself as initiator;
        // clients remove builderId, which the host fills with the id it dropped, for example one
        // timed out in coRoutineCheckLeaveBuilder. Messages this side sent are ignored.
        var msgA = msgW.messageA;
        
        if (msgA.initiatorId == myId)
        {
            return;
        }
        
        if (mIsServer)
        {
            _idToLastPingTime.Remove(msgA.initiatorId);
            if (idToBuilderNameDic.ContainsKey(msgA.initiatorId))
                _builderNameToIdDic.Remove(idToBuilderNameDic[msgA.initiatorId]);
            idToBuilderNameDic.Remove(msgA.initiatorId);
            selectingBricksByBuilders.Remove(msgA.initiatorId);
        }
        else
        {
            var messageA = msgA as Collaboration_LeaveABuilder;
            
            if (idToBuilderNameDic.ContainsKey(messageA.builderId))
            {
                _builderNameToIdDic.Remove(idToBuilderNameDic[messageA.builderId]);
                idToBuilderNameDic.Remove(messageA.builderId);
                selectingBricksByBuilders.Remove(messageA.builderId);
            }
        }

        if (onJoinOrLeaveBuilder != null) onJoinOrLeaveBuilder();
    }

    // OnChat
    private void OnChat(Collaboration_MessageW msgW)
    {
        // The sender already listed and shown its own message in sendChatMessage, so the echo is
        // dropped; the host relays every other message.
        if (msgW.messageA.initiatorId == myId)
        {
            return;
        }

        var msgA = msgW.messageA as Collaboration_Chat;

        chatMsgList.Add(msgA);

        if (mIsServer)
        {
            _server.sendToAll(msgA);
        }

        OnReceiveChatMsg?.Invoke(msgA);
    }

    // OnSelectingBricks
    private void OnSelectingBricks(Collaboration_MessageW msgW)
    {
        // Replaces the sender's highlighted parts, skipping ids that do not resolve. A sender
        // missing from selectingBricksByBuilders (not joined yet or already removed) returns
        // early, so its message is neither recorded as a ping nor relayed.
        if (msgW.messageA.initiatorId == myId)
        {
            return;
        }

        var msgA = msgW.messageA as Collaboration_SelectingBricks;

        List<LDrawPart> selectingBricksOfASelectingBuilder;

        if (!selectingBricksByBuilders.TryGetValue(msgA.initiatorId, out selectingBricksOfASelectingBuilder))
            return;

        selectingBricksOfASelectingBuilder.Clear();

        for (var i = 0; i < msgA.guid.Length; i++)
        {
            var partGUID = 0;
            if (GetUID(msgA.initiatorId, msgA.guid[i], out partGUID))
            {
                LDrawPart part;
                if (uidToLDrawPartMap.TryGetValue(partGUID, out part))
                {
                    selectingBricksOfASelectingBuilder.Add(part);
                }
            }
        }

        // Refreshes the sender's last-seen time for the 60 s timeout and relays the message with
        // the ids as received.
        if (mIsServer)
        {
            if (!_idToLastPingTime.ContainsKey(msgW.messageA.initiatorId))
                _idToLastPingTime.Add(msgA.initiatorId, Time.time);
            else
                _idToLastPingTime[msgA.initiatorId] = Time.time;

            _server.sendToAll(msgA);
        }
    }

    // OnUpdateBricksTransform
    private IEnumerator OnUpdateBricksTransform(Collaboration_MessageW msgW)
    {
        var msgA = msgW.messageA as Collaboration_TransformUpdatedBricks;

        return OnUpdateBricksTransform_CO(msgA);
    }

    /// <summary>
    /// Moves the listed parts to their new matrices on every side but the sender, translating ids
    /// in place; the host relays the message whether or not the initiator is the host.
    /// </summary>
    private IEnumerator OnUpdateBricksTransform_CO(Collaboration_TransformUpdatedBricks msg)
    {
        if (msg.initiatorId != myId)
        {
            for (var i = 0; i < msg.uids.Length; i++)
            {
                var partUID = 0;

                if (isConnected && !GetUID(msg.initiatorId, msg.uids[i], out partUID))
                {
                    Debug.Log(string.Format("Error: {0} is not existing.", msg.uids[i]));
                    continue;
                }

                msg.uids[i] = partUID;

                var part = uidToLDrawPartMap[partUID];

                BelleMex.Instance.translateABrick(part, msg.newTransforms[i].getMatrix4x4());
            }
        }

        if (mIsServer) _server.sendToAll(msg);

        yield break;
    }

    // OnChangeBricksColor
    private IEnumerator OnChangeBricksColor(Collaboration_MessageW msgW)
    {
        var msgA = msgW.messageA as Collaboration_ChangeBricksColor;

        return OnChangeBricksColor_CO(msgA);
    }

    /// <summary>
    /// Recolors the listed parts on every side but the initiator; unknown ids are logged and
    /// skipped, translated ids are written back before the host relays.
    /// </summary>
    private IEnumerator OnChangeBricksColor_CO(Collaboration_ChangeBricksColor msg)
    {
        if (msg.initiatorId == myId)
            yield break;

        for (var i = 0; i < msg.uids.Length; i++)
        {
            var partUID = 0;

            if (isConnected && !GetUID(msg.initiatorId, msg.uids[i], out partUID))
            {
                Debug.Log(string.Format("Error: {0} is not existing.", msg.uids[i]));
                continue;
            }

            if (!isConnected)
                yield break;

            msg.uids[i] = partUID;

            var part = uidToLDrawPartMap[partUID];

            BelleMex.Instance.changeBrickColor(part, msg.colorCode);
        }

        if (mIsServer) _server.sendToAll(msg);
    }


    // OnLinkSubModel
    private IEnumerator OnLinkSubModel(Collaboration_MessageW msgW)
    {
        var msgA = msgW.messageA as Collaboration_LinkSubModel;

        return OnLinkSubModel_CO(msgA);
    }

    /// <summary>
    /// Points a part at a different model. A newModelUid of 0 means the target had no id on the
    /// sender's side, and the model is then fetched from the library by file name; otherwise the id
    /// is translated. The initiator relinked locally already, so only the others apply it, and the
    /// host relays with translated ids.
    /// </summary>
    private IEnumerator OnLinkSubModel_CO(Collaboration_LinkSubModel msg)
    {
        var partUID = 0;
        var modelUID = 0;

        if (isConnected && !GetUID(msg.initiatorId, msg.partUid, out partUID))
        {
            Debug.Log(string.Format("Error: {0} is not existing.", msg.partUid));
            yield break;
        }

        if(msg.newModelUid != 0 && isConnected && !GetUID(msg.initiatorId, msg.newModelUid, out modelUID))
        {
            Debug.Log(string.Format("Error: {0} is not existing.", msg.newModelUid));
            yield break;
        }

        if (!isConnected)
            yield break;
        
        LDrawPart part;
        uidToLDrawPartMap.TryGetValue(partUID, out part);

        LDrawModel newModel;
        if(msg.newModelUid != 0)
            uidToLDrawModelMap.TryGetValue(modelUID, out newModel);
        else
            newModel = ModelLibrary.Instance.getModelForFileName(msg.newModelFileName, false);
        
        
        if (msg.initiatorId != myId)
        {
            BelleMex.Instance.linkAPartToSubModel(part, newModel);

            msg.partUid = partUID;
            msg.newModelUid = modelUID;

            if (mIsServer)
            {
                _server.sendToAll(msg);
            }
        }
    }

    // OnUnlinkSubModel
    private IEnumerator OnUnlinkSubModel(Collaboration_MessageW msgW)
    {
        var msgA = msgW.messageA as Collaboration_UnLinkSubModel;

        return OnUnlinkSubModel_CO(msgA);
    }

    /// <summary>
    /// Gives a part its own model in place of a shared submodel. The initiator holds the new model
    /// locally under newModelData.luid and records the host's ids for it; others call
    /// unlinkFromSubModel, apply the incoming ids to the model it returns, and the host relays the
    /// rewritten data.
    /// </summary>
    private IEnumerator OnUnlinkSubModel_CO(Collaboration_UnLinkSubModel msg)
    {
        var partUID = msg.partGuid;
        if (isConnected && !GetUID(msg.initiatorId, msg.partGuid, out partUID))
        {
            Debug.Log(string.Format("Error: {0} is not existing.", msg.partGuid));
            yield break;
        }

        if(!isConnected)
            yield break;
        
        LDrawPart part;
        uidToLDrawPartMap.TryGetValue(partUID, out part);

        if (msg.initiatorId == myId)
        {
            // The new model was created locally under newModelData.luid; the host's echo supplies
            // its host ids.
            ApplyUid(msg.initiatorId, uidToLDrawModelMap[msg.newModelData.luid], msg.newModelData);
        }
        else
        {
            GetUID(msg.initiatorId, msg.partGuid, out msg.partGuid);
            var oldModel = BelleMex.Instance.unlinkFromSubModel(TargetFile, part);

            msg.newModelData = ApplyUid(msg.initiatorId, oldModel, msg.newModelData);

            if (mIsServer) _server.sendToAll(msg);
        }
    }

    // OnCreateSubModel
    private IEnumerator OnCreateSubModel(Collaboration_MessageW msgW)
    {
        var msgA = msgW.messageA as Collaboration_CreateSubModel;

        return OnCreateSubModel_CO(msgA);
    }

    /// <summary>
    /// Wraps existing parts into a new submodel part placed in a step. The first pass only logs sub
    /// part ids that do not translate. The initiator maps the new part's ids; the others collect
    /// the listed parts by id, resolve the parent step and call CreateSubmodel, then apply the
    /// incoming ids to the resulting part, and the host relays.
    /// </summary>
    private IEnumerator OnCreateSubModel_CO(Collaboration_CreateSubModel msg)
    {
        var partData = msg.newPart;
        var modelData = partData.getModelData();

        var newModelUID = 0;
        foreach (var curStep in modelData.steps)
        {
            foreach (var curPart in curStep.subParts)
            {
                if (isConnected && !GetUID(msg.initiatorId, curPart.uid, out newModelUID))
                {
                    Debug.Log(string.Format("Error: {0} is not existing.", curPart.uid));
                    continue;
                }
                else if(!isConnected)
                    yield break;
            }
        }
        
        if (msg.initiatorId == myId)
        {
            ApplyUid(msg.initiatorId, uidToLDrawPartMap[partData.luid], partData);
        }
        else
        {
            var partList = new List<LDrawPart>();
            foreach (var curStep in modelData.steps)
            {
                foreach (var curPart in curStep.subParts)
                {
                    GetUID(msg.initiatorId, curPart.uid, out newModelUID);

                    partList.Add(uidToLDrawPartMap[newModelUID]);
                }
            }

            int parentStepUID;
            GetUID(msg.initiatorId, partData.parentStepUid, out parentStepUID);
            var stepForSubModel = uidToLDrawStepMap[parentStepUID];

            var newModelName = partData.partName;
            if (mIsServer)
            {
                // Only the host picks a fresh name; clients use the name carried by the message.
                newModelName = targetFile.NewSubModelName();
            }

            ICollection<LDrawStep> removedSteps;

            var newPart = BelleMex.Instance.CreateSubmodel(targetFile, stepForSubModel, newModelName, partList,
                out removedSteps);
            msg.newPart = ApplyUid(msg.initiatorId, newPart, partData);

            if (mIsServer)
            {
                _server.sendToAll(msg);
            }
        }
    }

    // OnPartsOutSubModel
    private IEnumerator OnPartsOutSubModel(Collaboration_MessageW msgW)
    {
        var msgA = msgW.messageA as Collaboration_PartsOutSubModel;

        return OnPartsOutSubModel_CO(msgA);
    }

    /// <summary>
    /// Releases a submodel's contents into the enclosing model. The host refuses when the target
    /// part is inside an edit lock and broadcasts the refusal with luid holding the sender's id and
    /// uid the host's; the initiator then undoes. On acceptance the initiator maps its locally
    /// created steps by their luid, and every other side performs the release and pairs the
    /// returned steps with the message's step data by position.
    /// </summary>
    private IEnumerator OnPartsOutSubModel_CO(Collaboration_PartsOutSubModel msg)
    {
        var targetPartData = msg.targetPart;
        var stepDataList = msg.steps;

        var targetPartUID = 0;
        if (isConnected && !GetUID(msg.initiatorId, targetPartData.uid, out targetPartUID))
        {
            Debug.Log(string.Format("Error: {0} is not existing.", targetPartData.uid));
            yield break;
        }

        if(!isConnected)
            yield break;

        // A refused message ends here on every side; only the initiator has something to undo.
        if (msg.state == -1)
        {
            if (msg.initiatorId == myId)
            {
                UndoAction(msg);
                OkayWindow.Instantiate("Fail to release the submodel (Someone is editing them)", "Fail to Release the Submodel");
            }
            yield break;
        }
        if (mIsServer && !canRemovePartGUIDs(new int[] { targetPartUID }))
        {
            msg.state = -1;
            // luid gets the sender's id and uid the host's, the same layout as an accepted echo.
            targetPartData.luid = targetPartData.uid;
            targetPartData.uid = targetPartUID;
            _server.sendToAll(msg);
            yield break;
        }

        var targetPart = uidToLDrawPartMap[targetPartUID];

        if (msg.initiatorId == myId)
        {
            for (var i = 0; i < stepDataList.Length; i++)
            {
                var curStepOnClient = uidToLDrawStepMap[stepDataList[i].luid];

                ApplyUid(msg.initiatorId, curStepOnClient, stepDataList[i]);
            }
        }
        else
        {
            msg.targetPart = ApplyUid(msg.initiatorId, targetPart, msg.targetPart);

            var stepList = BelleMex.Instance.partsOutSubmodel(targetFile, targetPart, msg.preserveSteps, msg.isReleaseRecursively);
            // For a recursive release the returned steps are sorted by Index, so the positional
            // pairing below runs in step order.
            if(msg.isReleaseRecursively)
                stepList.Sort((x, y) => x.Index - y.Index);

            for (var i = 0; i < stepList.Count; i++)
            {
                stepDataList[i] = ApplyUid(msg.initiatorId, stepList[i], stepDataList[i]);
            }

            if (mIsServer) _server.sendToAll(msg);
        }
    }

    // OnEditSubModel
    private IEnumerator OnEditSubModel(Collaboration_MessageW msgW)
    {
        var msgA = msgW.messageA as Collaboration_EditSubModel;

        return OnEditSubModel_CO(msgA);
    }

    /// <summary>
    /// Only the host keeps edit locks: it translates the path of part ids the sender is editing
    /// inside and stores it as that sender's single lock, replacing any earlier one. Clients ignore
    /// the message.
    /// </summary>
    private IEnumerator OnEditSubModel_CO(Collaboration_EditSubModel msg)
    {
        if (mIsServer)
        {
            var uid = 0;
            for (var i = 0; i < msg.guids.Length; i++)
            {
                if (!GetUID(msg.initiatorId, msg.guids[i], out uid))
                {
                    Debug.Log(string.Format("Error: {0} is not existing.", msg.guids[i]));
                    continue;
                }

                msg.guids[i] = uid;
            }

            if (idToEditSubModelPartGUIDs.ContainsKey(msg.initiatorId))
            {
                idToEditSubModelPartGUIDs.Remove(msg.initiatorId);
            }

            idToEditSubModelPartGUIDs.Add(msg.initiatorId, msg.guids);
        }

        yield break;
    }

    /// <summary>
    /// Clears the sender's lock on the host; clients ignore the message.
    /// </summary>
    private void OnEditSubModelEnd(Collaboration_MessageW msgW)
    {
        var msgA = msgW.messageA as Collaboration_EditSubModelEnd;

        if (mIsServer)
        {
            if (idToEditSubModelPartGUIDs.ContainsKey(msgA.initiatorId))
            {
                idToEditSubModelPartGUIDs.Remove(msgA.initiatorId);
            }
        }
    }
    
    // OnEditAssembly
    private IEnumerator OnEditAssembly(Collaboration_MessageW msgW)
    {
        var msgA = msgW.messageA as Collaboration_EditAssembly;
        
        return OnEditAssembly_CO(msgA);
    }

    /// <summary>
    /// The initiator, on the host's echo, applies the host ids to its part's model when model data
    /// is attached. Other sides give the part its own assembly model when its model is not a
    /// modified assembly yet or is shared with other placed parts, and apply the incoming ids; the
    /// host then records the part as the sender's lock and relays with luid and uid rewritten.
    /// </summary>
    private IEnumerator OnEditAssembly_CO(Collaboration_EditAssembly msg)
    {
        int partUid;
        LDrawPart part = null;
        GetUID(msg.initiatorId, msg.uid, out partUid);
        part = uidToLDrawPartMap[partUid];
        
        if (msg.initiatorId == myId)
        {
            if (msg.modelDataInBytes != null)
            {
                var modelData = msg.getModelData();
                ApplyUid(msg.initiatorId, part.Model, modelData);
            }
        }
        else
        {
            if (!part.Model.IsModifiedAssemblyBrick || part.Model.IsHaveMoreThanOneAssignedPartInWorld)
            {
                //Generate New Assembly
                AssemblyManager.Instance.generateNewAssemblyLDrawPart(part);
                Collaboration_ModelData modelData = msg.getModelData();
                modelData = ApplyUid(msg.initiatorId, part.Model, modelData);
                if (mIsServer)
                    msg.setModelData(modelData);
            }
            if (mIsServer)
            {
                msg.luid = msg.uid;
                msg.uid = partUid;
                
                if (idToEditSubModelPartGUIDs.ContainsKey(msg.initiatorId))
                {
                    idToEditSubModelPartGUIDs.Remove(msg.initiatorId);
                }
                // Replaces any earlier lock of this sender with the edited part alone.
                idToEditSubModelPartGUIDs.Add(msg.initiatorId, new int[]{partUid});
                
                _server.sendToAll(msg);

            }
        }

        yield break;
    }
    
    private void OnEndEditAssembly(Collaboration_MessageW msgW)
    {
        var msgA = msgW.messageA as Collaboration_EndEditAssembly;
        
        if (mIsServer)
        {
            if (idToEditSubModelPartGUIDs.ContainsKey(msgA.initiatorId))
            {
                idToEditSubModelPartGUIDs.Remove(msgA.initiatorId);
            }
        }
    }
    
    // OnEditFlexibleElement
    private IEnumerator OnEditFlexibleElement(Collaboration_MessageW msgW)
    {
        var msgA = msgW.messageA as Collaboration_EditFlexibleElement;
        
        return OnEditFlexibleElement_CO(msgA);
    }

    /// <summary>
    /// The host records the part being edited as the sender's lock; nothing else changes until
    /// EndEditFlexibleElement brings the rebuilt model.
    /// </summary>
    private IEnumerator OnEditFlexibleElement_CO(Collaboration_EditFlexibleElement msg)
    {
        int partUid;
        GetUID(msg.initiatorId, msg.uid, out partUid);
        if (mIsServer)
        {
            if (idToEditSubModelPartGUIDs.ContainsKey(msg.initiatorId))
            {
                idToEditSubModelPartGUIDs.Remove(msg.initiatorId);
            }
            idToEditSubModelPartGUIDs.Add(msg.initiatorId, new int[]{partUid});
        }

        yield break;
    }
    
    // OnEndEditFlexibleElement
    private IEnumerator OnEndEditFlexibleElement(Collaboration_MessageW msgW)
    {
        var msgA = msgW.messageA as Collaboration_EndEditFlexibleElement;
        
        return OnEndEditFlexibleElement_CO(msgA);
    }

    /// <summary>
    /// Other sides replace the part's model with the one rebuilt from the shipped text and rename
    /// the part after it; the host also releases the sender's lock and relays with luid and uid
    /// rewritten.
    /// </summary>
    private IEnumerator OnEndEditFlexibleElement_CO(Collaboration_EndEditFlexibleElement msg)
    {
        int partUid;
        LDrawPart part = null;
        GetUID(msg.initiatorId, msg.uid, out partUid);
        part = uidToLDrawPartMap[partUid];

        if (msg.initiatorId != myId)
        {
            var modelInfo = ParseFlexibleModelInfo(targetFile, msg.modelData);
            
            part.PartName = modelInfo.FileName;
            part.Model = modelInfo;

            if (mIsServer)
            {
                msg.luid = msg.uid;
                msg.uid = partUid;
                
                if (idToEditSubModelPartGUIDs.ContainsKey(msg.initiatorId))
                {
                    idToEditSubModelPartGUIDs.Remove(msg.initiatorId);
                }

                _server.sendToAll(msg);
            }
        }
        
        yield break;
    }

    // MergeSteps
    private IEnumerator OnMergeSteps(Collaboration_MessageW msgW)
    {
        var msgA = msgW.messageA as Collaboration_MergeSteps;

        return OnMergeSteps_CO(msgA);
    }

    /// <summary>
    /// Merges the listed steps on every side but the initiator; translated ids are written back
    /// before the host relays.
    /// </summary>
    private IEnumerator OnMergeSteps_CO(Collaboration_MergeSteps msg)
    {
        if (msg.initiatorId == myId)
            yield break;

        var stepList = new List<LDrawStep>();

        var stepUid = 0;
        for (var i = 0; i < msg.guid.Length; i++)
        {
            if (isConnected && !GetUID(msg.initiatorId, msg.guid[i], out stepUid))
            {
                Debug.Log(string.Format("Error: {0} is not existing.", msg.guid[i]));
                continue;
            }

            if (!isConnected)
                yield break;

            msg.guid[i] = stepUid;
            stepList.Add(uidToLDrawStepMap[msg.guid[i]]);
        }

        BelleMex.Instance.mergeSteps(targetFile, stepList);

        if (mIsServer) _server.sendToAll(msg);
    }

    // UpdateStepInfo
    private IEnumerator OnUpdateStepInfo(Collaboration_MessageW msgW)
    {
        var msgA = msgW.messageA as Collaboration_UpdateStepInfo;

        return OnUpdateStepInfo_CO(msgA);
    }

    /// <summary>
    /// Passes the step and the listed parts to updateStepInfo on every side but the initiator; both
    /// the part ids and the step id are translated first, and the host relays the translated
    /// message.
    /// </summary>
    private IEnumerator OnUpdateStepInfo_CO(Collaboration_UpdateStepInfo msg)
    {
        if (msg.initiatorId == myId)
            yield break;

        var partList = new List<LDrawPart>();

        var uid = 0;
        for (var i = 0; i < msg.partGuids.Length; i++)
        {
            if (isConnected && !GetUID(msg.initiatorId, msg.partGuids[i], out uid))
            {
                Debug.Log(string.Format("Error: {0} is not existing.", msg.partGuids[i]));
                continue;
            }

            if (!isConnected)
                yield break;

            msg.partGuids[i] = uid;
            partList.Add(uidToLDrawPartMap[msg.partGuids[i]]);
        }

        if (isConnected && !GetUID(msg.initiatorId, msg.stepGuid, out uid))
        {
            Debug.Log(string.Format("Error: {0} is not existing.", msg.stepGuid));
            yield break;
        }

        if (!isConnected)
            yield break;

        msg.stepGuid = uid;

        var step = uidToLDrawStepMap[msg.stepGuid];

        BelleMex.Instance.updateStepInfo(targetFile, step, partList);

        if (mIsServer)
            _server.sendToAll(msg);
    }

    // OnRenameSubModel
    private IEnumerator OnRenameSubModel(Collaboration_MessageW msgW)
    {
        var msgA = msgW.messageA as Collaboration_RenameSubModel;

        return OnRenameSubModel_CO(msgA);
    }

    /// <summary>
    /// Renames a submodel found by id on every side but the initiator; an id that translates but
    /// matches no model skips the rename, and the host relays either way.
    /// </summary>
    private IEnumerator OnRenameSubModel_CO(Collaboration_RenameSubModel msg)
    {
        if (msg.initiatorId != myId)
        {
            LDrawModel model;
            int modelUid = 0;
            if (isConnected && !GetUID(msg.initiatorId, msg.modelGuid, out modelUid))
            {
                Debug.Log(string.Format("Error: {0} is not existing.", msg.modelGuid));
                yield break;
            }

            if(!isConnected)
                yield break;

            msg.modelGuid = modelUid;
            if (uidToLDrawModelMap.TryGetValue(msg.modelGuid, out model))
                BelleMex.Instance.renameModel(targetFile, model, msg.newModelName);

            if (mIsServer)
                _server.sendToAll(msg);
        }
    }

    // Client calls method
    // Client & Server both
    public void sendChatMessage(string msgString)
    {
        // Shows the message locally first and then sends it; OnChat drops the echo. builderName
        // carries the user id.
        var _msg = new Collaboration_Chat();
        _msg.initiatorId = myId;
        _msg.builderName = PriviNexLoginService.Instance.LoggedInUser?.UserId;
        _msg.chatString = msgString;

        chatMsgList.Add(_msg);

        if (OnReceiveChatMsg != null) OnReceiveChatMsg(_msg);

        if (mIsServer) _server.sendToAll(_msg);
        else _client.SendToServer(_msg);
    }

    /// <summary>
    /// Sent by OnConnectedToHost; the host answers in OnJoinABuilder with the full roster.
    /// </summary>
    public void joinToHost()
    {
        var msg = new Collaboration_JoinABuilder();
        msg.initiatorId = myId;
        msg.builderName = PriviNexLoginService.Instance.LoggedInUser?.Username;
        _client.SendToServer(msg);
    }

    /// <summary>
    /// initiatorId is always this side and builderId the builder leaving; the immediate send
    /// variants are used here, both from Close right before the connection ends and from the host's
    /// timeout sweep for other builders.
    /// </summary>
    public void leaveFromHost(string clientID)
    {
        var msg = new Collaboration_LeaveABuilder();
        msg.initiatorId = myId;
        msg.builderId = clientID;
        if (mIsServer) _server.sendToAllImmediate(msg);
        else _client.SendToServerImmediate(msg);
    }

    /// <summary>
    /// Empty request; the host fills contents and modelDatas in OnLoadModel_Host and sends the
    /// reply to this connection only.
    /// </summary>
    public void loadModelFromHost()
    {
        var msg = new Collaboration_LoadModel();
        msg.initiatorId = myId;
        msg.modelDatas = null;
        msg.contents = "";
        _client.SendToServer(msg);
    }

    public void addBrick(LDrawPart part)
    {
        var _partList = new List<LDrawPart>();
        _partList.Add(part);

        addBricks(_partList);
    }


    /// <summary>
    /// Builds part data, assigning ids to new parts (negative on a client), and sends it. A client
    /// records an AddBricksAction under the message id so a refusal from the host can be undone;
    /// the host broadcasts directly without running its own checks.
    /// </summary>
    public void addBricks(List<LDrawPart> partList)
    {
        if (TargetFile == null) return;

        var msg = new Collaboration_AddBricks();
        msg.initiatorId = myId;
        msg.msgUID = GenerateMSGUID();

        msg.parts = new Collaboration_PartData[partList.Count];
        for (int i = 0; i < partList.Count; i++)
        {
            msg.parts[i] = generatePartData(partList[i], mIsServer);
        }
        
        if (mIsServer)
        {
            _server.sendToAll(msg);
        }
        else
        {
            var addBricksAction = new AddBricksAction(partList);

            InitUndoAction(msg, addBricksAction);

            _client.SendToServer(msg);
        }
    }
    
    public Collaboration_MessageA deleteBrick(LDrawPart part, IUndoAction action)
    {
        var _partList = new List<LDrawPart>();
        _partList.Add(part);
        
        return deleteBricks(_partList, action);
    }

    /// <summary>
    /// Every part must already have an id, since the dictionary indexer throws otherwise. The undo
    /// action is recorded for both roles; the host checks edit locks at once and undoes and reports
    /// on refusal, while a client learns of a refusal from the echo. Returns the sent message, so
    /// callers can attach more undo actions with AddUndoAction, or null when nothing was sent.
    /// </summary>
    public Collaboration_MessageA deleteBricks(List<LDrawPart> partList, IUndoAction action)
    {
        if (TargetFile == null || partList.Count == 0) return null;

        var msg = new Collaboration_DeleteBricks();
        msg.initiatorId = myId; 
        msg.msgUID = GenerateMSGUID();

        msg.uid = new int[partList.Count];
        for (int i = 0; i < partList.Count; i++)
        {
            msg.uid[i] = ldrawPartToUIDMap[partList[i]];
        }
        
        InitUndoAction(msg, action);

        if (mIsServer)
        {
            if (canRemovePartGUIDs(msg.uid))
            {
                _server.sendToAll(msg);
            }
            else
            {
                UndoAction(msg);
                OkayWindow.Instantiate("Fail to delete the bricks (Someone is editing them)", "Fail to Delete the Bricks");
                return null;
            }
            
        }
        else
        {
            _client.SendToServer(msg);
        }
        return msg;
    }

    /// <summary>
    /// The index is read from the part's current position, so the part must already sit in its
    /// parent step.
    /// </summary>
    public void insertBrick(LDrawPart part)
    {
        if (TargetFile == null) return;

        var msg = new Collaboration_InsertBrick();
        msg.initiatorId = myId;

        msg.msgUID = GenerateMSGUID();

        msg.part = generatePartData(part, mIsServer);

        msg.index = part.ParentStep.SubPrimitives.IndexOf(part);

        if (mIsServer)
        {
            _server.sendToAll(msg);
        }
        else
        {
            var insertBricksAction = new InsertBricksAction(part);
            InitUndoAction(msg, insertBricksAction);

            _client.SendToServer(msg);
        }
    }

    /// <summary>
    /// Sends every part queued since the last send in one message; a part without an id is sent
    /// with id 0 and its matrix entry left at the array's default. Called from Update's throttle.
    /// </summary>
    private void sendUpdateBricksTransform()
    {
        var msg = new Collaboration_TransformUpdatedBricks();
        msg.initiatorId = myId;

        var partList = waitingPartSetToUpdateTransform.ToList();
        var uids = new int[partList.Count];
        var newTransforms = new Collaboration_Matrix4x4[partList.Count];

        for (var i = 0; i < partList.Count; i++)
        {
            var curPart = partList[i];
            if (ldrawPartToUIDMap.TryGetValue(curPart, out uids[i]))
                newTransforms[i] = new Collaboration_Matrix4x4(curPart.TransformMatrix);
        }

        msg.uids = uids;
        msg.newTransforms = newTransforms;

        msg.msgUID = GenerateMSGUID();
        
        if (mIsServer) _server.sendToAll(msg);
        else _client.SendToServer(msg);

        waitingPartSetToUpdateTransform.Clear();
    }

    /// <summary>
    /// Only queues; Update sends at most once per 0.05 s, and the set keeps one entry per part
    /// however often it moves. At 60 fps a continuous drag goes out every fourth frame, about 15
    /// messages per second.
    /// </summary>
    public void updateBricksTransform(List<LDrawPart> partList)
    {
        isNeedToUpdateBricksTransform = true;
        foreach (var curPart in partList) waitingPartSetToUpdateTransform.Add(curPart);
    }

    public void changeBricksColor(List<LDrawPart> partList, int colorCode)
    {
        if (TargetFile == null) return;

        var msg = new Collaboration_ChangeBricksColor();
        msg.initiatorId = myId;
        msg.msgUID = GenerateMSGUID();
        var uids = new int[partList.Count];

        for (var i = 0; i < partList.Count; i++)
        {
            var curPart = partList[i];
            uids[i] = ldrawPartToUIDMap[curPart];
        }

        msg.uids = uids;
        msg.colorCode = colorCode;

        if (mIsServer) _server.sendToAll(msg);
        else _client.SendToServer(msg);
    }

    /// <summary>
    /// Gives the new step an id (negative on a client) and sends it with its position and its
    /// parent model's id; a parent model without an id is sent as 0.
    /// </summary>
    public void insertStep(LDrawStep step)
    {
        if (TargetFile == null) return;

        var msg = new Collaboration_InsertStep();
        msg.initiatorId = myId;

        var parentModelUid = 0;
        ldrawModelToUIDMap.TryGetValue(step.ParentModel, out parentModelUid);
        msg.parentModelUid = parentModelUid;


        msg.msgUID = GenerateMSGUID();
        msg.index = step.ParentModel.Steps.IndexOf(step);

        msg.uid = generateStepUid(step, mIsServer);

        if (mIsServer) _server.sendToAll(msg);
        else _client.SendToServer(msg);
    }

    /// <summary>
    /// The collection is copied to a list so it can be indexed; every step must already have an id.
    /// </summary>
    public void deleteSteps(ICollection<LDrawStep> steps)
    {
        if (TargetFile == null) return;

        var _list = new List<LDrawStep>(steps);

        var msg = new Collaboration_DeleteSteps();

        msg.initiatorId = myId;
        msg.uids = new int[steps.Count];
        msg.msgUID = GenerateMSGUID();

        for (var i = 0; i < steps.Count; i++)
        {
            msg.uids[i] = ldrawStepToUIDMap[_list[i]];
        }

        if (mIsServer) _server.sendToAll(msg);
        else _client.SendToServer(msg);
    }

    public void renameSubModel(LDrawModel model, string newName)
    {
        if (TargetFile == null) return;

        StartCoroutine(RenameSubModel_CO(model, newName));
    }

    /// <summary>
    /// Waits frame by frame until the model has an id, and gives up when the connection drops.
    /// </summary>
    private IEnumerator RenameSubModel_CO(LDrawModel model, string newName)
    {
        var msg = new Collaboration_RenameSubModel();
        msg.initiatorId = myId;

        var modelUID = -1;
        while (!ldrawModelToUIDMap.TryGetValue(model, out modelUID))
        {
            yield return null;
            if (!isConnected) yield break;
        }

        msg.modelGuid = modelUID;

        msg.newModelName = newName;
        msg.msgUID = GenerateMSGUID();
        
        if (mIsServer) _server.sendToAll(msg);
        else _client.SendToServer(msg);
    }

    /// <summary>
    /// Sends the new model's data with ids generated on this side; the host maps them in
    /// OnUnlinkSubModel_CO.
    /// </summary>
    public void unlinkSubModel(LDrawPart part, LDrawModel oldModel, LDrawModel newModel)
    {
        if (TargetFile == null) return;

        var msg = new Collaboration_UnLinkSubModel();

        msg.initiatorId = myId;

        ldrawPartToUIDMap.TryGetValue(part, out msg.partGuid);

        msg.newModelData = generateModelData(newModel, mIsServer);
        msg.msgUID = GenerateMSGUID();
        
        if (mIsServer) _server.sendToAll(msg);
        else _client.SendToServer(msg);
    }

    /// <summary>
    /// A target model without an id is sent as 0 together with its file name, which receivers use
    /// to fetch it from the library.
    /// </summary>
    public void linkSubModel(LDrawPart part, LDrawModel newModel)
    {
        if (TargetFile == null) return;

        var msg = new Collaboration_LinkSubModel();

        msg.initiatorId = myId;

        int partUID;
        ldrawPartToUIDMap.TryGetValue(part, out partUID);

        int modelUID;
        ldrawModelToUIDMap.TryGetValue(newModel, out modelUID);

        msg.partUid = partUID;
        msg.newModelUid = modelUID;
        msg.newModelFileName = newModel.FileName;
        if (mIsServer)
        {
            _server.sendToAll(msg);
        }
        else
        {
            _client.SendToServer(msg);
        }
    }

    /// <summary>
    /// Only newPart is sent; its embedded model data lists the wrapped parts by id.
    /// </summary>
    public void createSubModel(LDrawPart newPart, List<LDrawPart> subPartList)
    {
        if (TargetFile == null) return;

        var msg = new Collaboration_CreateSubModel();
        msg.initiatorId = myId;
        
        msg.newPart = generatePartData(newPart, mIsServer);
        
        if (mIsServer) _server.sendToAll(msg);
        else _client.SendToServer(msg);
    }

    /// <summary>
    /// Same pattern as deleteBricks: the undo action is recorded for both roles, the host checks
    /// the target part against edit locks at once, and a client learns of a refusal from the echo.
    /// </summary>
    public void partsOutSubModel(LDrawPart part, List<LDrawStep> stepList, bool preserveSteps, bool isReleaseRecursively, IUndoAction action)
    {
        if (TargetFile == null) return;

        var msg = new Collaboration_PartsOutSubModel();

        msg.initiatorId = myId;

        msg.targetPart = generatePartData(part, mIsServer);
        msg.isReleaseRecursively = isReleaseRecursively;
        msg.preserveSteps = preserveSteps;
        msg.msgUID = GenerateMSGUID();
        msg.steps = new Collaboration_StepData[stepList.Count];

        for (var i = 0; i < stepList.Count; i++)
        {
            msg.steps[i] = generateStepData(stepList[i], mIsServer);
        }

        InitUndoAction(msg, action);
        if (mIsServer)
        {
            if (canRemovePartGUIDs(new int[] { msg.targetPart.uid }))
            {
                _server.sendToAll(msg);
            }
            else
            {
                UndoAction(msg);
                OkayWindow.Instantiate("Fail to release the submodel (Someone is editing them)", "Fail to Release the Submodel");
                return;
            }
        }
        else
        {
            _client.SendToServer(msg);
        }
    }

    /// <summary>
    /// partPath is the chain of parts being edited inside; the host stores it as its own lock
    /// without sending, a client sends it for the host to store.
    /// </summary>
    public void editSubModel(List<LDrawPart> partPath)
    {
        if (TargetFile == null) return;

        var msg = new Collaboration_EditSubModel();
        msg.initiatorId = myId;

        msg.msgUID = GenerateMSGUID();
        if (mIsServer)
        {
            msg.guids = new int[partPath.Count];
            for (var i = 0; i < partPath.Count; i++)
            {
                msg.guids[i] = ldrawPartToUIDMap[partPath[i]];
            }

            if (idToEditSubModelPartGUIDs.ContainsKey(myId))
            {
                idToEditSubModelPartGUIDs.Remove(myId);
            }

            idToEditSubModelPartGUIDs.Add(myId, msg.guids);
        }
        else
        {
            msg.guids = new int[partPath.Count];
            for (var i = 0; i < partPath.Count; i++)
            {
                msg.guids[i] = ldrawPartToUIDMap[partPath[i]];
            }

            _client.SendToServer(msg);
        }
    }

    public void editSubModelEnd()
    {
        if (TargetFile == null) return;

        if (mIsServer)
        {
            if (idToEditSubModelPartGUIDs.ContainsKey(myId))
            {
                idToEditSubModelPartGUIDs.Remove(myId);
            }
        }
        else
        {
            var msg = new Collaboration_EditSubModelEnd();

            msg.initiatorId = myId;
            
            _client.SendToServer(msg);
        }
    }
    
    /// <summary>
    /// isFirstEdit attaches the part's model data for the receiving handlers; the host records its
    /// own lock and broadcasts at once.
    /// </summary>
    public void editAssembly(LDrawPart part, bool isFirstEdit)
    {
        if (TargetFile == null) return;

        var msg = new Collaboration_EditAssembly();
        msg.initiatorId = myId;

        msg.msgUID = GenerateMSGUID();
        
        msg.uid = ldrawPartToUIDMap[part];
        if (isFirstEdit)
        {
            msg.setModelData(generateModelData(part.Model, mIsServer));
        }

        if (mIsServer)
        {
            if (idToEditSubModelPartGUIDs.ContainsKey(myId))
            {
                idToEditSubModelPartGUIDs.Remove(myId);
            }

            idToEditSubModelPartGUIDs.Add(myId, new int[]{msg.uid});
            _server.sendToAll(msg);

        }
        else
        {
            _client.SendToServer(msg);
        }
    }
    
    public void EndEditAssembly()
    {
        if (TargetFile == null) return;

        if (mIsServer)
        {
            if (idToEditSubModelPartGUIDs.ContainsKey(myId))
            {
                idToEditSubModelPartGUIDs.Remove(myId);
            }
        }
        else
        {
            var msg = new Collaboration_EndEditAssembly();

            msg.initiatorId = myId;
            
            _client.SendToServer(msg);
        }
    }
    
    public void EditFlexibleElement(LDrawPart part)
    {
        if (TargetFile == null) return;

        var msg = new Collaboration_EditFlexibleElement();
        msg.initiatorId = myId;

        msg.msgUID = GenerateMSGUID();
        
        msg.uid = ldrawPartToUIDMap[part];

        if (mIsServer)
        {
            if (idToEditSubModelPartGUIDs.ContainsKey(myId))
            {
                idToEditSubModelPartGUIDs.Remove(myId);
            }

            idToEditSubModelPartGUIDs.Add(myId, new int[]{msg.uid});
            _server.sendToAll(msg);

        }
        else
        {
            _client.SendToServer(msg);
        }
    }
    
    /// <summary>
    /// Unlike the other end-of-edit calls this one is sent by both roles, because it carries the
    /// rebuilt model text the others apply; the host drops its own lock first.
    /// </summary>
    public void EndEditFlexibleElement(LDrawPart part)
    {
        if (TargetFile == null) return;

        if (mIsServer)
        {
            if (idToEditSubModelPartGUIDs.ContainsKey(myId))
            {
                idToEditSubModelPartGUIDs.Remove(myId);
            }
        }

        var msg = new Collaboration_EndEditFlexibleElement();

        msg.initiatorId = myId;

        msg.msgUID = GenerateMSGUID();

        msg.uid = ldrawPartToUIDMap[part];
        GenerateFlexibleModelInfo(part.Model, out msg.modelData);
        
        if (mIsServer)
        {
            _server.sendToAll(msg);
        }
        else
        {
            _client.SendToServer(msg);
        }
    }

    /// <summary>
    /// Every step must already have an id, since the dictionary indexer throws otherwise.
    /// </summary>
    public void mergeSteps(List<LDrawStep> stepList)
    {
        var msg = new Collaboration_MergeSteps();
        msg.initiatorId = myId;
        msg.guid = new int[stepList.Count];
        for (var i = 0; i < stepList.Count; i++)
        {
            msg.guid[i] = ldrawStepToUIDMap[stepList[i]];
        }

        if (mIsServer) _server.sendToAll(msg);
        else _client.SendToServer(msg);
    }

    /// <summary>
    /// Every part must have an id; a step without one is sent as 0.
    /// </summary>
    public void updateStepInfo(LDrawStep step, List<LDrawPart> partList)
    {
        if (TargetFile == null) return;

        var msg = new Collaboration_UpdateStepInfo();
        msg.initiatorId = myId;

        var partGuids = new int[partList.Count];
        for (var i = 0; i < partList.Count; i++)
        {
            partGuids[i] = ldrawPartToUIDMap[partList[i]];
        }

        msg.partGuids = partGuids;
        
        ldrawStepToUIDMap.TryGetValue(step, out var stepGuid);
        msg.stepGuid = stepGuid;
        
        if (mIsServer)
        {
            _server.sendToAll(msg);
        }
        else
        {
            _client.SendToServer(msg);
        }
    }

    // guid Management
    private int generatePartUid(LDrawPart part, bool isHost)
    {
        // Returns the part's id, creating one only if it has none; ids created on the host also
        // map to themselves in _guidToluidMap.
        int uid;
        if (!ldrawPartToUIDMap.TryGetValue(part, out uid))
        {
            uid = generateGUID(isHost);
            ldrawPartToUIDMap[part] = uid;
            uidToLDrawPartMap[uid] = part;

            if (isHost)
            {
                _guidToluidMap[uid] = uid;
            }
        }

        return uid;
    }

    /// <summary>
    /// With generateChildUid it also assigns ids to every step and to each part directly in those
    /// steps; models used by those parts are not visited, which is why generateGUIDDictionay walks
    /// every submodel of the file.
    /// </summary>
    private int generateModelUid(LDrawModel model, bool isHost, bool generateChildUid = false)
    {
        var uid = 0;
        if (!ldrawModelToUIDMap.TryGetValue(model, out uid))
        {
            uid = generateGUID(isHost);
            ldrawModelToUIDMap[model] = uid;
            uidToLDrawModelMap[uid] = model;

            if (isHost)
            {
                _guidToluidMap[uid] = uid;
            }
        }

        if (generateChildUid)
            for (var i = 0; i < model.Steps.Count; i++)
            {
                generateStepUid(model.Steps[i], isHost, generateChildUid);
            }

        return uid;
    }

    private int generateStepUid(LDrawStep step, bool isHost, bool generateChildUid = false)
    {
        var uid = 0;
        if (!ldrawStepToUIDMap.TryGetValue(step, out uid))
        {
            uid = generateGUID(isHost);
            ldrawStepToUIDMap[step] = uid;
            uidToLDrawStepMap[uid] = step;

            if (isHost)
            {
                _guidToluidMap[uid] = uid;
            }
        }

        if (generateChildUid)
            for (var i = 0; i < step.SubPrimitives.Count; i++)
            {
                if (step.SubPrimitives[i] is LDrawPart)
                {
                    generatePartUid(step.SubPrimitives[i] as LDrawPart, isHost);
                }
            }

        return uid;
    }

    /// <summary>
    /// Merges a part's ids between the wire data and this side's maps. The host makes sure the part
    /// has a host id, records the sender's id for it, rewrites the data as luid = sender id and uid
    /// = host id and translates the parent step. A client records the host id's translation and
    /// files the part under the resulting key. Both then rename the part to the data's name and
    /// recurse into embedded model data.
    /// </summary>
    private Collaboration_PartData ApplyUid(string initiatorId, LDrawPart part, Collaboration_PartData partData)
    {
        if (mIsServer)
        {
            var uid = generatePartUid(part, mIsServer);

            SetUID(initiatorId, partData.uid, uid);

            partData.luid = partData.uid;
            partData.uid = uid;
            GetUID(initiatorId, partData.parentStepUid, out partData.parentStepUid);
        }
        else
        {
            SetUID(initiatorId, partData.luid, partData.uid);

            var uid = 0;
            if (!GetUID(initiatorId, partData.uid, out uid))
            {
                uid = partData.uid;
            }
            
            ldrawPartToUIDMap[part] = uid;
            uidToLDrawPartMap[uid] = part;
        }

        part.PartName = partData.partName;

        if (partData.modelDataInBytes != null)
        {
            // The model overload recurses into steps and parts, so one call maps a whole nested
            // tree.
            partData.setModelData(ApplyUid(initiatorId, part.Model, partData.getModelData()));
        }

        return partData;
    }

    /// <summary>
    /// Same exchange for a model; when the data's file name differs, the model is renamed, notified
    /// and added to the target file again. Steps are paired by index, so the data must list at
    /// least as many steps as the model has.
    /// </summary>
    private Collaboration_ModelData ApplyUid(string initiatorId, LDrawModel model, Collaboration_ModelData modelData)
    {
        if (mIsServer)
        {
            var uid = generateModelUid(model, mIsServer);

            SetUID(initiatorId, modelData.uid, uid);

            modelData.luid = modelData.uid;
            modelData.uid = uid;
        }
        else
        {
            SetUID(initiatorId, modelData.luid, modelData.uid);

            var uid = 0;
            if (!GetUID(initiatorId, modelData.uid, out uid))
            {
                uid = modelData.uid;
            }
            
            ldrawModelToUIDMap[model] = uid;
            uidToLDrawModelMap[uid] = model;
        }

        if (model.FileName != modelData.modelFileName)
        {
            model.ModelName = model.FileName = modelData.modelFileName;
            model.Description = model.FileName;

            model.notifyRenamed();
            
            targetFile.AddSubModel(model);
        }

        for (var i = 0; i < model.Steps.Count; i++)
        {
            var stepData = modelData.steps[i];
            var step = model.Steps[i];

            modelData.steps[i] = ApplyUid(initiatorId, step, stepData);
        }

        return modelData;
    }

    /// <summary>
    /// Same exchange for a step; parts are paired by position, the n-th LDrawPart among
    /// SubPrimitives taking subParts[n], so the data must list parts in that order.
    /// </summary>
    private Collaboration_StepData ApplyUid(string initiatorId, LDrawStep step, Collaboration_StepData stepData)
    {
        if (mIsServer)
        {
            var uid = generateStepUid(step, mIsServer);

            SetUID(initiatorId, stepData.uid, uid);

            stepData.luid = stepData.uid;
            stepData.uid = uid;
            GetUID(initiatorId, stepData.parentModelGuid, out stepData.parentModelGuid);
        }
        else
        {
            SetUID(initiatorId, stepData.luid, stepData.uid);

            var uid = 0;
            if (!GetUID(initiatorId, stepData.uid, out uid))
            {
                uid = stepData.uid;
            }
            ldrawStepToUIDMap[step] = uid;
            uidToLDrawStepMap[uid] = step;
        }
        var partCount = 0;
        foreach (var subPrimitive in step.SubPrimitives)
        {
            if (subPrimitive is LDrawPart)
            {
                var part = subPrimitive as LDrawPart;

                var partData = stepData.subParts[partCount];

                stepData.subParts[partCount++] = ApplyUid(initiatorId, part, partData);
            }
        }


        return stepData;
    }

    /// <summary>
    /// Called by the TargetFile setter and reads mIsServer, so the role has to be set before the
    /// file.
    /// </summary>
    private void generateGUIDDictionay()
    {
        if (TargetFile == null) return;

        for (var i = 0; i < TargetFile.SubModels.Count; i++)
        {
            generateModelUid(TargetFile.SubModels[i], mIsServer, true);
        }
    }

    /// <summary>
    /// Snapshot of a model for the wire: file name, original name, id and each step's data, with
    /// ids created where missing.
    /// </summary>
    private Collaboration_ModelData generateModelData(LDrawModel model, bool isHost, bool isForLoadModel = false)
    {
        var modelData = new Collaboration_ModelData();

        modelData.modelFileName = model.FileName;
        modelData.originalFileName = model.OriginalFilename;
        modelData.uid = generateModelUid(model, isHost);
        modelData.steps = new Collaboration_StepData[model.Steps.Count];
        for (var i = 0; i < modelData.steps.Length; i++)
        {
            modelData.steps[i] = generateStepData(model.Steps[i], isHost, isForLoadModel);
        }

        return modelData;
    }

    /// <summary>
    /// The parent model gets an id here if it had none.
    /// </summary>
    private Collaboration_StepData generateStepData(LDrawStep step, bool isHost, bool isForLoadModel = false)
    {
        var stepData = new Collaboration_StepData();

        stepData.parentModelGuid = generateModelUid(step.ParentModel, isHost);
        stepData.uid = generateStepUid(step, isHost);

        var subPartList = step.SubParts;
        stepData.subParts = new Collaboration_PartData[subPartList.Count];
        for (var i = 0; i < subPartList.Count; i++)
        {
            stepData.subParts[i] = generatePartData(subPartList[i], isHost, isForLoadModel);
        }

        return stepData;
    }

    /// <summary>
    /// A custom part whose model has no id yet carries the text of that model and the custom models
    /// it uses, and the model is added to the target file's custom models; a submodel part carries
    /// its whole nested model data. isForLoadModel skips both. A parent step without an id leaves
    /// parentStepUid at 0 and logs.
    /// </summary>
    private Collaboration_PartData generatePartData(LDrawPart part, bool isHost, bool isForLoadModel = false)
    {
        var partData = new Collaboration_PartData();

        if (part.ParentStep != null && !ldrawStepToUIDMap.TryGetValue(part.ParentStep, out partData.parentStepUid))
            Debug.Log("UnRegistered LDrawStep!!!");

        partData.colorCode = part.ColorCode;
        partData.partName = part.PartName;
        partData.transformMatrix = new Collaboration_Matrix4x4(part.TransformMatrix);
        partData.uid = generatePartUid(part, isHost);
        partData.isSubModel = part.Model.isSubModel;
        partData.IsCustomPart = part.Model.IsCustomModel || part.Model.IsCustomModelInIO;

        if (!isForLoadModel && partData.IsCustomPart && !ldrawModelToUIDMap.ContainsKey(part.Model))
        {
            GenerateCustomModelInfo(ExtractCustomModels(part.Model), out partData.customModelContents,
                out partData.customConnectivityContents, out partData.customColliderContents);

            targetFile.AddCustomModel(part.Model);
        }

        if (!isForLoadModel && partData.isSubModel)
        {
            var modelData = generateModelData(part.Model, isHost, isForLoadModel);
            partData.setModelData(modelData);
        }

        return partData;
    }

    /// <summary>
    /// Starts a fresh undo list under the message id, replacing any list already there;
    /// AddUndoAction appends and needs the list to exist.
    /// </summary>
    public void InitUndoAction(Collaboration_MessageA messageA, IUndoAction action)
    {
        undoActionDic[messageA.msgUID] = new List<IUndoAction>();
        undoActionDic[messageA.msgUID].Add(action);
    }

    public void AddUndoAction(Collaboration_MessageA messageA, IUndoAction action)
    {
        undoActionDic[messageA.msgUID].Add(action);
    }
    
    /// <summary>
    /// Reverts each recorded action locally by its concrete type and removes it from the undo
    /// history; an action of another type is only removed from the history. A message id with no
    /// recorded list does nothing.
    /// </summary>
    private void UndoAction(Collaboration_MessageA msg)
    {
        if (!undoActionDic.ContainsKey(msg.msgUID))
            return;
        
        foreach (var action in undoActionDic[msg.msgUID])
        {
            if (action is RemoveBricksAction)
            {
                (action as RemoveBricksAction).undoLocally();
            }
            else if (action is RemoveStepAction)
            {
                (action as RemoveStepAction).undoLocally();
            }
            else if (action is RemoveStepsAction)
            {
                (action as RemoveStepsAction).undoLocally();
            }
            else if (action is PartsOutSubModelAction)
            {
                (action as PartsOutSubModelAction).undoLocally();
            }
            else if (action is AddBricksAction)
            {
                (action as AddBricksAction).undoLocally();
            }
            else if (action is InsertBricksAction)
            {
                (action as InsertBricksAction).undoLocally();
            }
            
            UndoRedoManager.Instance.RemoveUndoAction(action);
        }

        //We remove this undoAction because this message was blocked, so there is no need to send UndoMessage, (sending UndoMeesage is useless and will cause and error)
        undoActionDic.Remove(msg.msgUID); 
        
    }
    

    /// <summary>
    /// False when any given id appears in any builder's edit lock, the caller's own included.
    /// Example: builder A's lock holds [12, 30]; removing [30] is refused and [31] allowed. The ids
    /// must already be host ids.
    /// </summary>
    private bool canRemovePartGUIDs(int[] partGUIDs)
    {
        foreach (var key in idToEditSubModelPartGUIDs.Keys)
        {
            foreach (var n in idToEditSubModelPartGUIDs[key])
            {
                foreach (var m in partGUIDs)
                {
                    if (n == m)
                    {
                        return false;
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// A step whose ParentModel is null counts as removed, the case the initiator's failure message
    /// describes.
    /// </summary>
    private bool canInsertBrick(string initiatorID, Collaboration_PartData partData)
    {
        var parentStepUID = 0;
        GetUID(initiatorID, partData.parentStepUid, out parentStepUID);

        if (uidToLDrawStepMap[parentStepUID].ParentModel == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Checks every part; one unknown or detached parent step rejects the whole message.
    /// </summary>
    private bool canInsertBricks(string initiatorID, Collaboration_PartData[] partDatas)
    {
        foreach (var curPartdata in partDatas)
        {
            var parentStepUID = 0;
            GetUID(initiatorID, curPartdata.parentStepUid, out parentStepUID);
            if (!uidToLDrawStepMap.ContainsKey(parentStepUID))
            {
                return false;
            }
            if (uidToLDrawStepMap[parentStepUID].ParentModel == null)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Caches the relay URI before any session can start.
    /// </summary>
    private void Start()
    {
        GetRelayServiceUri();
        current = this;
    }

    /// <summary>
    /// Main-thread side of the disconnect flag and of the transform throttle.
    /// </summary>
    private void Update()
    {
        if (changeToDisconnected)
        {
            isConnected = false;
            if (onConnectionStateChanged != null) onConnectionStateChanged();
            changeToDisconnected = false;

            // With a file still open the session is only marked disconnected; Close runs here only
            // when no file is set.
            if (targetFile == null) Close();
        }

        // Sends at most once per 0.05 s; moves queued in between wait for the next allowed frame.
        if (isNeedToUpdateBricksTransform && Time.time > lastSendBricksTransformTime + 0.05f)
        {
            lastSendBricksTransformTime = Time.time;
            isNeedToUpdateBricksTransform = false;
            sendUpdateBricksTransform();
        }
    }

    /// <summary>
    /// Single consumer of the receive queue. Each frame it drains every queued message unless a
    /// model download is in progress; while no file is set, only roster, chat, connect and load
    /// messages are handled and the rest are dropped. Coroutine handlers are stepped inline through
    /// MoveNext, so the next message waits until the current handler finishes and changes are
    /// applied in arrival order.
    /// </summary>
    private IEnumerator HandleMessage_CO()
    {
        while (isConnected)
        {
            yield return null;

            // The Count check runs outside the lock; the dequeue itself is locked.
            while (receivingMsgQueue.Count != 0 && !isOnLoadingModel)
            {
                Collaboration_MessageW msgW = null;
                lock (this) msgW = receivingMsgQueue.Dequeue();

                // Empty entries are skipped without ending the loop.
                if (msgW == null || msgW.messageA == null) continue;

                var msgType = msgW.messageA.msgType;
                if (targetFile == null &&
                    msgType != CollaborationMsgT.JoinABuilder &&
                    msgType != CollaborationMsgT.Connect &&
                    msgType != CollaborationMsgT.LeaveABuilder &&
                    msgType != CollaborationMsgT.Chat &&
                    msgType != CollaborationMsgT.LoadModel)
                    continue;

                IEnumerator handler = null;
                switch (msgType)
                {
                    case CollaborationMsgT.JoinABuilder:
                        OnJoinABuilder(msgW);
                        break;
                    case CollaborationMsgT.LeaveABuilder:
                        OnLeaveABuilder(msgW);
                        break;
                    case CollaborationMsgT.Chat:
                        OnChat(msgW);
                        break;
                    case CollaborationMsgT.SelectingBricks:
                        OnSelectingBricks(msgW);
                        break;
                    case CollaborationMsgT.LoadModel:
                        // The host answers a model request; a client loads the reply inline like
                        // the other coroutine handlers.
                        if (mIsServer) OnLoadModel_Host(msgW);
                        else handler = OnLoadModel_Client(msgW);
                        break;
                    case CollaborationMsgT.AddBricks:
                        handler = OnAddBricks(msgW);
                        break;
                    case CollaborationMsgT.ChangeBricksColor:
                        handler = OnChangeBricksColor(msgW);
                        break;
                    case CollaborationMsgT.CreateSubModel:
                        handler = OnCreateSubModel(msgW);
                        break;
                    case CollaborationMsgT.DeleteBricks:
                        handler = OnDeleteBricks(msgW);
                        break;
                    case CollaborationMsgT.DeleteSteps:
                        handler = OnDeleteSteps(msgW);
                        break;
                    case CollaborationMsgT.InsertBrick:
                        handler = OnInsertBrick(msgW);
                        break;
                    case CollaborationMsgT.InsertStep:
                        handler = OnInsertStep(msgW);
                        break;
                    case CollaborationMsgT.MergeSteps:
                        handler = OnMergeSteps(msgW);
                        break;
                    case CollaborationMsgT.PartsOutSubModel:
                        handler = OnPartsOutSubModel(msgW);
                        break;
                    case CollaborationMsgT.TransformUpdatedBricks:
                        handler = OnUpdateBricksTransform(msgW);
                        break;
                    case CollaborationMsgT.UpdateStepInfo:
                        handler = OnUpdateStepInfo(msgW);
                        break;
                    case CollaborationMsgT.RenameSubModel:
                        handler = OnRenameSubModel(msgW);
                        break;
                    case CollaborationMsgT.UnlinkSubModel:
                        handler = OnUnlinkSubModel(msgW);
                        break;
                    case CollaborationMsgT.LinkSubModel:
                        handler = OnLinkSubModel(msgW);
                        break;
                    case CollaborationMsgT.EditSubModel:
                        handler = OnEditSubModel(msgW);
                        break;
                    case CollaborationMsgT.EditSubModelEnd:
                        OnEditSubModelEnd(msgW);
                        break;
                    case CollaborationMsgT.EditAssembly:
                        handler = OnEditAssembly(msgW);
                        break;
                    case CollaborationMsgT.EndEditAssembly:
                        OnEndEditAssembly(msgW);
                        break;
                    case CollaborationMsgT.EditFlexibleElement:
                        handler = OnEditFlexibleElement(msgW);
                        break;
                    case CollaborationMsgT.EndEditFlexibleElement:
                        handler = OnEndEditFlexibleElement(msgW);
                        break;
                }

                if (handler != null)
                {
                    // Yields from the handler, including a started nested coroutine, pass straight
                    // to Unity, which waits on them as if this coroutine had yielded them.
                    while (handler.MoveNext())
                        yield return handler.Current;
                }
            }
        }

        Debug.Log("HandleMessage_CO: Terminated");
    }

    /// <summary>
    /// Builder name to user id, the reverse of idToBuilderNameDic; both are updated together by the
    /// join and leave handlers.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, string> _builderNameToIdDic =
        new System.Collections.Generic.Dictionary<string, string>();

    private int _clientIdGenerator = 1;
    private Dictionary<int, Color> _colorForClient = new Dictionary<int, Color>();

    /// <summary>
    /// Next host id; the TargetFile setter resets it together with luidGenerator.
    /// </summary>
    private int _guidGenerator = 1;
    /// <summary>
    /// On a client, host id to local key, read by GetUID; on the host, identity entries written by
    /// the generate...Uid methods.
    /// </summary>
    private Dictionary<int, int> _guidToluidMap = new Dictionary<int, int>();
    /// <summary>
    /// Host only: Time.time of each builder's last SelectingBricks message, read by the 60 s sweep.
    /// </summary>
    private Dictionary<string, float> _idToLastPingTime = new Dictionary<string, float>();

    public List<Collaboration_Chat> chatMsgList = new List<Collaboration_Chat>();

    /// <summary>
    /// User id to builder name, rebuilt on clients from the roster in OnJoinABuilder.
    /// </summary>
    public Dictionary<string, string> idToBuilderNameDic = new Dictionary<string, string>();

    /// <summary>
    /// Host only: for each builder, the host part ids that builder is editing inside; removals
    /// touching them are refused.
    /// </summary>
    public Dictionary<string, int[]> idToEditSubModelPartGUIDs = new Dictionary<string, int[]>();

    /// <summary>
    /// True whenever no session is open; SetupClient also reads it as the success flag of its
    /// fallback chain.
    /// </summary>
    public bool isClosed = true;

    /// <summary>
    /// The object-to-id maps pair with the uidTo... maps below and are always written together; on
    /// the host they hold host ids, on clients local keys.
    /// </summary>
    private Dictionary<LDrawModel, int> ldrawModelToUIDMap = new Dictionary<LDrawModel, int>();

    private Dictionary<LDrawPart, int> ldrawPartToUIDMap = new Dictionary<LDrawPart, int>();

    private Dictionary<LDrawStep, int> ldrawStepToUIDMap = new Dictionary<LDrawStep, int>();

    /// <summary>
    /// Written by UdpSender on the discovery thread, keyed by advertised host name; cleared by
    /// DiscoverHost.
    /// </summary>
    public Dictionary<string, HostInfo> LocalHostNameToInfoDic = new Dictionary<string, HostInfo>();

    /// <summary>
    /// Next local id; counts down from -1.
    /// </summary>
    private int luidGenerator = -1;

    /// <summary>
    /// Defaults to hosting; SetupServer and SetupClient set it, and every id method branches on it.
    /// </summary>
    public bool mIsServer = true;

    private int msgUIDGenerator = 1;
    /// <summary>
    /// Discovery port: the listener binds it and the sender broadcasts to it.
    /// </summary>
    private int portNumberReceiveUDP = 6189;
    /// <summary>
    /// Written by network callbacks under lock(this) and read only by HandleMessage_CO.
    /// </summary>
    private Queue<Collaboration_MessageW> receivingMsgQueue = new Queue<Collaboration_MessageW>();

    public Dictionary<string, List<LDrawPart>> selectingBricksByBuilders =
        new Dictionary<string, List<LDrawPart>>();

    private Dictionary<int, LDrawModel> uidToLDrawModelMap = new Dictionary<int, LDrawModel>();

    private Dictionary<int, LDrawPart> uidToLDrawPartMap = new Dictionary<int, LDrawPart>();

    private Dictionary<int, LDrawStep> uidToLDrawStepMap = new Dictionary<int, LDrawStep>();

    /// <summary>
    /// Keyed by msgUID; filled by InitUndoAction and AddUndoAction, emptied per message by
    /// UndoAction.
    /// </summary>
    public Dictionary<int, List<IUndoAction>> undoActionDic = new Dictionary<int, List<IUndoAction>>();
    private Dictionary<string, int> userIdToColorIndexDic = new Dictionary<string, int>();
    
    //Dictionary(userid, Dictionary(luid(server), guid))
    private Dictionary<string, Dictionary<int, int>> userIdToluidToguidMap = new Dictionary<string, Dictionary<int, int>>();
    private HashSet<LDrawPart> waitingPartSetToUpdateTransform = new HashSet<LDrawPart>();

    /// <summary>
    /// Called by Zenject injection; hosting, the model download and custom model parsing use these
    /// services, so injection has to happen before a session starts.
    /// </summary>
    [Inject]
    public void Init(ILoadedFileService loadedFileService, ConnectivityFileReader connectivityFileReader, ColliderFileReader colliderFileReader, ConnectivityFileWriter connectivityFileWriter, IConnectivityDatabaseService connectivityDatabaseService, IColliderDatabaseService colliderDatabaseService)
    {
        _loadedFileService = loadedFileService;
        _connectivityFileReader = connectivityFileReader;
        _colliderFileReader = colliderFileReader;
        _connectivityFileWriter = connectivityFileWriter;
        _connectivityDatabaseService = connectivityDatabaseService;
        _colliderDatabaseService = colliderDatabaseService;
    }

    // UDP
    public void setUpUDPListener(int port = 6189)
    {
        // An existing listener thread makes this a no-op; Close and DiscoverHost null the field so
        // the next call starts a fresh one.
        if (udpListeningThread != null) return;

        portNumberReceiveUDP = port;

        udpListeningThread = new Thread(UdpListener);
        udpListeningThread.IsBackground = true;
        udpListeningThread.Start();
    }

    /// <summary>
    /// Runs on its own background thread. While hosting, it answers each
    /// "[Discovery]StudioBuildTogether" datagram with an advertisement carrying the user id, the
    /// encrypted password, the local IPv4 address and the last used port, sent back to the sender's
    /// endpoint. The loop runs while udpListeningThread still refers to this thread; errors inside
    /// it go to the console and the loop continues.
    /// </summary>
    public void UdpListener()
    {
        try
        {
            receivingUdpClient = new UdpClient(portNumberReceiveUDP);
        }
        catch (Exception err)
        {
            // Another program on this machine listens on the port already: no advertisements from here.
            Debug.LogException(err);
            return;
        }

        while (udpListeningThread == Thread.CurrentThread)
            try
            {
                var anyIP = new IPEndPoint(IPAddress.Any, 0);
                var bytes = receivingUdpClient.Receive(ref anyIP);
                if (bytes == null) continue;

                var sendingMessage = Encoding.ASCII.GetString(bytes);
                if (mIsServer && ("[Discovery]StudioBuildTogether").Equals(sendingMessage.ToString()))
                {
                    var message =
                        $"[Advertisement]StudioBuildTogether:{PriviNexLoginService.Instance.LoggedInUser?.UserId},{lastlyUsedEncryptedPwd},{privateIPAddress},{Preferences.Instance.PriviNexConfig.LastlyUsedPortNumberForBuildTogether}";
                    var sendBytes = Encoding.ASCII.GetBytes(message);
                    var client = new UdpClient();
                    client.Send(sendBytes, sendBytes.Length, anyIP);
                    client.Close();
                }
               
            }
            catch (Exception err)
            {
                Console.WriteLine(err.ToString());
            }
    }

    /// <summary>
    /// Broadcasts one discovery datagram to the discovery port, then makes 50 receive attempts on
    /// the same socket, sleeping 100 ms after each that returns. Every advertisement received while
    /// not connected becomes a HostInfo stored by host name, replacing an earlier entry for that
    /// name. Receive blocks, so the loop ends only after 50 datagrams or 50 failures.
    /// </summary>
    public void UdpSender()
    {
        sendingUdpClient = new UdpClient();

        sendingUdpClient.EnableBroadcast = true;
        var sndBytes = Encoding.ASCII.GetBytes("[Discovery]StudioBuildTogether");

        sendingUdpClient.Send(sndBytes, sndBytes.Length,
            new IPEndPoint(IPAddress.Broadcast, portNumberReceiveUDP));
     
        for (var i=0; i<50; i++)
        {
            try
            {
                var anyIP = new IPEndPoint(IPAddress.Any, 0);
                var bytes = sendingUdpClient.Receive(ref anyIP);

                if (bytes != null)
                {
                    var advertisingMessage = Encoding.ASCII.GetString(bytes);

                    if (!isConnected && advertisingMessage.ToString()
                            .StartsWith("[Advertisement]StudioBuildTogether:"))
                    {
                        var hostInfo = new HostInfo(
                            advertisingMessage.Substring("[Advertisement]StudioBuildTogether:".Length));

                        LocalHostNameToInfoDic[hostInfo.HostName] = hostInfo;

                        if (OnFoundHost != null) OnFoundHost();
                    }
                }

                Thread.Sleep(100);
            }
            catch (Exception err)
            {
                Console.WriteLine(err.ToString());
            }
        }
       
    }

    /// <summary>
    /// Restarts discovery: forgets found hosts, stops any listener and sender the same way Close
    /// does, and starts a new sender thread. The listener is not restarted here, so this side stops
    /// answering discovery until setUpUDPListener runs again.
    /// </summary>
    public void DiscoverHost()
    {
        LocalHostNameToInfoDic.Clear();
        
        if (udpListeningThread != null && udpListeningThread.IsAlive)
        {
            udpListeningThread = null;
        }

        if (receivingUdpClient != null) receivingUdpClient.Close();

        if (udpSendingThread != null && udpSendingThread.IsAlive)
        {
            udpSendingThread = null;
        }

        if (sendingUdpClient != null) sendingUdpClient.Close();
        
        udpSendingThread = new Thread(UdpSender);
        udpSendingThread.IsBackground = true;
        udpSendingThread.Start();
    }

    // used for UDP advertisement
    public static string Decrypt(string textToDecrypt, string key)
    {
        // Inverse of Encrypt with the same key derivation; the input must be Base64.
        var rijndaelCipher = new RijndaelManaged();
        rijndaelCipher.Mode = CipherMode.CBC;
        rijndaelCipher.Padding = PaddingMode.PKCS7;

        rijndaelCipher.KeySize = 0x80;
        rijndaelCipher.BlockSize = 0x80;
        var encryptedData = Convert.FromBase64String(textToDecrypt);
        var pwdBytes = Encoding.UTF8.GetBytes(key);
        var keyBytes = new byte[0x10];
        var len = pwdBytes.Length;
        if (len > keyBytes.Length) len = keyBytes.Length;
        Array.Copy(pwdBytes, keyBytes, len);
        rijndaelCipher.Key = keyBytes;
        rijndaelCipher.IV = keyBytes;
        var plainText = rijndaelCipher.CreateDecryptor().TransformFinalBlock(encryptedData, 0, encryptedData.Length);
        return Encoding.UTF8.GetString(plainText);
    }

    // used for UDP advertisement
    public static string Encrypt(string textToEncrypt, string key)
    {
        // AES-128 (Rijndael with 128-bit blocks) in CBC mode with PKCS7 padding. The key is the
        // UTF-8 bytes of key, cut to 16 or padded with zero bytes, and the same 16 bytes serve as
        // the IV, so equal text and key always give the same Base64 output. Example: key "abc"
        // gives the bytes 0x61 0x62 0x63 followed by 13 zero bytes.
        var rijndaelCipher = new RijndaelManaged();
        rijndaelCipher.Mode = CipherMode.CBC;
        rijndaelCipher.Padding = PaddingMode.PKCS7;

        rijndaelCipher.KeySize = 0x80;
        rijndaelCipher.BlockSize = 0x80;
        var pwdBytes = Encoding.UTF8.GetBytes(key);
        var keyBytes = new byte[0x10];
        var len = pwdBytes.Length;
        if (len > keyBytes.Length) len = keyBytes.Length;
        Array.Copy(pwdBytes, keyBytes, len);
        rijndaelCipher.Key = keyBytes;
        rijndaelCipher.IV = keyBytes;
        var transform = rijndaelCipher.CreateEncryptor();
        var plainText = Encoding.UTF8.GetBytes(textToEncrypt);
        return Convert.ToBase64String(transform.TransformFinalBlock(plainText, 0, plainText.Length));
    }
}
