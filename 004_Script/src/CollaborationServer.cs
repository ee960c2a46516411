/*
 * Hosts a Build Together session. setUpServer starts a TCP listener on every local address and,
 * when a relay address is given, registers the session with the relay service. Each accepted
 * socket and the relay connection become a CollaborationClientHandler in one list, which is locked
 * because handlers are added and removed from async continuations. Handlers pass received messages
 * to onReceiveMsg and report disconnects or failed sends, which remove them. Sending walks a copy
 * of the list. terminate stops accepting, terminates the handlers and empties the list.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Script.Collaboration.RelayServiceResponse;
using Script.Patcher;
using Script.Services;
using UnityEngine;

/// <summary>
/// The host of a Build Together session. Builders on the network connect over TCP; the session is
/// also registered with the relay service under the host's user id and password, and the relay's
/// builders come in through one more connection to it. Every builder's message goes to onReceiveMsg.
/// </summary>
public class CollaborationServer
{
    /// <summary>
    /// Query templates for the relay service, with the relay base address as the first argument;
    /// the host name and password are escaped before they are put in.
    /// </summary>
    private const string k_RegisterHostUriFormat = "{0}/RegisterHost?hostName={1}&pwd={2}&portNo={3}";
    private const string k_ListClientActionsUriFormat = "{0}/ListClientActions?hostId={1}";
    private const string k_PutHostActionUriFormat = "{0}/PutHostAction?hostId={1}";

    private readonly NetworkRepository _networkRepository;
    private readonly PriviNexLoginService _loginService;
    private readonly List<CollaborationClientHandler> _handlers = new List<CollaborationClientHandler>();
    private TcpListener _listener;
    /// <summary>
    /// Set only by terminate; it ends the accept loop and keeps a relay registration that answers
    /// late from adding a handler.
    /// </summary>
    private bool _isTerminated;

    public event Action<Collaboration_MessageW> onReceiveMsg;
    public event Action<CollaborationClientHandler> onConnected;
    public event Action<CollaborationClientHandler> onDisconnected;

    public CollaborationServer(NetworkRepository networkRepository, PriviNexLoginService loginService)
    {
        _networkRepository = networkRepository;
        _loginService = loginService;
    }

    public void setUpServer(string relayServiceUri, int port, string pwd)
    {
        _listener = new TcpListener(IPAddress.Any, port);
        _listener.Start();
        // The accept loop runs in the background, so setUpServer returns as soon as the listener
        // starts.
        AcceptingTask().Forget();

        // With a null or empty relay address, only builders who can reach the TCP port can join.
        if (!string.IsNullOrEmpty(relayServiceUri))
            RegisterToRelayServiceAsync(relayServiceUri, port, pwd).Forget();
    }

    private async UniTask AcceptingTask()
    {
        while (!_isTerminated)
        {
            TcpClient socket;
            try
            {
                // When terminate stops the listener this await throws, which ends the loop.
                socket = await _listener.AcceptTcpClientAsync();
            }
            catch (Exception)
            {
                // The listener was stopped.
                break;
            }
            AddHandler(new CollaborationClientHandler(socket));
        }
    }

    private async UniTask RegisterToRelayServiceAsync(string relayServiceUri, int port, string pwd)
    {
        try
        {
            // The logged-in user's id names the session, and an empty name is sent when no user is
            // logged in.
            string uri = string.Format(k_RegisterHostUriFormat, relayServiceUri, Uri.EscapeDataString(_loginService.LoggedInUser?.UserId ?? string.Empty),
                Uri.EscapeDataString(pwd ?? string.Empty), port);
            var session = JsonConvert.DeserializeObject<SessionInfoResponse>(await _networkRepository.GetStringFromURLAsync(uri, CancellationToken.None, 5));
            // terminate may have run while the request was pending, and then no relay connection
            // is opened.
            if (_isTerminated || session == null)
                return;
            // Both relay addresses use the session id from the reply. The server time becomes the
            // handler's starting point, so actions from before it are skipped.
            AddHandler(new CollaborationWebClientHandler(string.Format(k_PutHostActionUriFormat, relayServiceUri, session.Id),
                string.Format(k_ListClientActionsUriFormat, relayServiceUri, session.Id), session.ServerDateTime));
        }
        catch (Exception e)
        {
            // A relay failure is only logged, and direct TCP joining keeps working.
            Debug.LogWarning("The session is not on the relay service: " + e.Message);
        }
    }

    private void AddHandler(CollaborationClientHandler handler)
    {
        // The lambda reads onReceiveMsg when a message arrives, so subscribers added later still
        // receive messages.
        handler.OnReceiveMsg = msg => onReceiveMsg?.Invoke(msg);
        handler.OnDisconnected = RemoveHandler;
        // A handler whose send fails is terminated and dropped, not retried.
        handler.OnFailToSendMsg = failed =>
        {
            failed.Terminate();
            RemoveHandler(failed);
        };
        lock (_handlers)
            _handlers.Add(handler);
        onConnected?.Invoke(handler);
    }

    private void RemoveHandler(CollaborationClientHandler handler)
    {
        bool isRemoved;
        lock (_handlers)
            isRemoved = _handlers.Remove(handler);
        // Remove returns false for a handler that is already gone, so a second report from the
        // same handler raises no second onDisconnected.
        if (isRemoved)
            onDisconnected?.Invoke(handler);
    }

    /// <summary>
    /// The copy is taken under the lock, so sending or terminating runs without holding the lock,
    /// and removals during a loop do not disturb it.
    /// </summary>
    private List<CollaborationClientHandler> Handlers
    {
        get
        {
            lock (_handlers)
                return new List<CollaborationClientHandler>(_handlers);
        }
    }

    public void sendToAll(Collaboration_MessageA msg)
    {
        foreach (var handler in Handlers)
            handler.Send(msg);
    }

    /// <summary>
    /// Sends before returning, for a message that must go out before the session closes.
    /// </summary>
    public void sendToAllImmediate(Collaboration_MessageA msg)
    {
        foreach (var handler in Handlers)
        {
            try
            {
                // Each send is started without being awaited, so the catch only sees exceptions
                // thrown before the send's first await.
                handler.SendImmediate(new List<Collaboration_MessageA> { msg }).Forget();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public void sendToClient(CollaborationClientHandler handler, Collaboration_MessageA msg)
    {
        handler.Send(msg);
    }

    public void terminate()
    {
        _isTerminated = true;
        _listener?.Stop();
        foreach (var handler in Handlers)
            handler.Terminate();
        // The list is emptied directly, not through RemoveHandler.
        lock (_handlers)
            _handlers.Clear();
    }
}
