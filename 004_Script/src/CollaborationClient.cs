/*
 * Opens a collaboration connection, either straight over TCP or through an HTTP relay service, and
 * hands it to a handler object. The handler's receive, connect and disconnect callbacks are
 * re-raised as this class's own events. Outgoing messages go to the handler's queue or are written
 * at once, and Terminate shuts the handler down.
 */
using Script.Collaboration.RelayServiceResponse;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using System;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

public class CollaborationClient
{
    private CollaborationClientHandler _clientHandler;
    private TcpClient _socket;

    private string _relayServiceUri;
    private const string k_SessionInfoRequestUriFormat = "{0}/GetSessionInfo?hostName={1}&pwd={2}";
    private const string k_ListHostActionsUriFormat = "{0}/ListHostActions?hostId={1}";
    private const string k_PutActionUriFormat = "{0}/PutClientAction?hostId={1}";

    public event Action<Collaboration_MessageW> OnReceiveMsg;
    public event Action OnConnected;
    public event Action<CollaborationClientHandler> OnDisconnected;
    
    /// <summary>
    /// Blocks the caller for up to five seconds while connecting; on timeout the socket is closed
    /// and a TimeoutException is thrown, and a refused connection surfaces from EndConnect. Handler
    /// callbacks are wired before OnConnected fires, and the finally block releases the wait handle
    /// on every path.
    /// </summary>
    public void ConnectTo(string ipAddr, int port)
    {
        _socket = new TcpClient();
        var result = _socket.BeginConnect(ipAddr, port, null, null);
        var waitHandle = result.AsyncWaitHandle;

        try
        {
            var success = result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(5), false);
            if (!success)
            {
                _socket.Close();
                throw new TimeoutException();
            }
            _socket.EndConnect(result);

            _clientHandler = new CollaborationClientHandler(_socket);
            _clientHandler.OnReceiveMsg = HandleReceivedMsg;
            _clientHandler.OnDisconnected = (CollaborationClientHandler userId) => 
            {
                OnDisconnected?.Invoke(_clientHandler);
            };
            // A send failure terminates the handler and is then reported as a disconnect, so
            // subscribers see OnDisconnected for both causes. The event carries the current
            // _clientHandler field, not the lambda's parameter.
            _clientHandler.OnFailToSendMsg = (CollaborationClientHandler userId) => 
            {
                _clientHandler.Terminate();
                OnDisconnected?.Invoke(_clientHandler);
            };
            
            OnConnected?.Invoke();
        }
        finally
        {
            waitHandle.Close();
        }
    }
    
    /// <summary>
    /// Returns at once: the session lookup runs in the background, OnConnected is raised from its
    /// callback, and an error there does not reach this caller. With base R and host id h1, the
    /// handler is given R/ListHostActions?hostId=h1 and R/PutClientAction?hostId=h1 along with the
    /// server's reported time.
    /// </summary>
    public void ConnectToWithRelayService(string relayServiceUri, string hostname, string pwd)
    {
        _relayServiceUri = relayServiceUri;
        GetSessionToRelayServiceAsync(hostname, pwd, (string hostId, DateTime serverDateTime) => {
            string listActionsUri = string.Format(k_ListHostActionsUriFormat, relayServiceUri, hostId);
            string putActionUri = string.Format(k_PutActionUriFormat, relayServiceUri, hostId);
            _clientHandler = new CollaborationWebClientHandler(putActionUri, listActionsUri, serverDateTime);
            _clientHandler.OnReceiveMsg = HandleReceivedMsg;
            _clientHandler.OnDisconnected = (CollaborationClientHandler userId) =>
            {
                OnDisconnected?.Invoke(_clientHandler);
            };
            _clientHandler.OnFailToSendMsg = (CollaborationClientHandler userId) =>
            {
                _clientHandler.Terminate();
                OnDisconnected?.Invoke(_clientHandler);
            };

            OnConnected?.Invoke();
        }).Forget();
    }

    private async UniTask<bool> GetSessionToRelayServiceAsync(string hostName, string pwd, Action<string, DateTime> callBack)
    {
        // Host name and password are escaped for the query string, with null treated as empty. The
        // returned JSON supplies the host id and server time passed to the callback.
        string requestUri = string.Format(k_SessionInfoRequestUriFormat, _relayServiceUri,
            Uri.EscapeDataString(hostName ?? string.Empty), Uri.EscapeDataString(pwd ?? string.Empty));
        

        string response = await Script.Patcher.NetworkRepository.Instance.GetStringFromURLAsync(requestUri, CancellationToken.None, 5);
        SessionInfoResponse sessionInfo = JsonConvert.DeserializeObject<SessionInfoResponse>(response);
        callBack(sessionInfo.Id, sessionInfo.ServerDateTime);
        return true;
    }
    
    /// <summary>
    /// Goes to the handler's send queue; before any connection exists this does nothing.
    /// </summary>
    public void SendToServer(Collaboration_MessageA msg)
    {
        _clientHandler?.Send(msg);
    }
    
    /// <summary>
    /// Wraps one message in a list and hands it to SendImmediate, bypassing the queue. The returned
    /// task is not awaited.
    /// </summary>
    public void SendToServerImmediate(Collaboration_MessageA msg)
    {
        var messages = new System.Collections.Generic.List<Collaboration_MessageA>();
        messages.Add(msg);
        try
        {
            _clientHandler?.SendImmediate(messages);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }
    
    void HandleReceivedMsg(Collaboration_MessageW msg)
    {
        OnReceiveMsg?.Invoke(msg);
    }

    public void Terminate()
    {
        _clientHandler?.Terminate();
    }
}
