/*
 * Carries collaboration messages over a TCP stream as framed packets: 2 start bytes, a 4-byte
 * big-endian payload length, the serialized message and 2 end bytes. Senders put messages into a
 * locked queue, and a background loop drains and writes it. A second loop reads the stream,
 * resynchronizes on the start marker, checks the end marker and passes each decoded message to
 * OnReceiveMsg. Both loops run until _isTerminated is set, either by Terminate or by a closed
 * stream.
 */
using System;
using System.Net.Sockets;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Task = System.Threading.Tasks.Task;
using System.Collections.Generic;

public class CollaborationClientHandler
{
    public delegate void CollaborationMessageDelegate(Collaboration_MessageW msg);
    public delegate void CollaborationClientHandlerDelegate(CollaborationClientHandler clientHandler);

    public CollaborationMessageDelegate OnReceiveMsg;
    public CollaborationClientHandlerDelegate OnDisconnected;
    public CollaborationClientHandlerDelegate OnFailToSendMsg;
    
    protected TcpClient _socket;
    protected NetworkStream _stream;
    protected bool _isTerminated;
    /// <summary>
    /// Counts consecutive failed batches; a successful send resets it to 0.
    /// </summary>
    protected int _sendFailCount;
    protected System.Collections.Generic.Queue<Collaboration_MessageA> _sendingQueue = new System.Collections.Generic.Queue<Collaboration_MessageA>();
    protected byte[] _startBytes = { 250, 175 };
    protected byte[] _endBytes = { 175, 250 };
    /// <summary>
    /// Scratch buffer for the length prefix, reused by every frame this instance writes.
    /// </summary>
    protected byte[] _payloadLength = new byte[4];

    /// <summary>
    /// Leaves _socket and _stream null and starts neither loop.
    /// </summary>
    public CollaborationClientHandler()
    {

    }

    /// <summary>
    /// Takes an already connected socket, sets both buffers to 8192 bytes and starts the receive
    /// and send loops as fire-and-forget tasks. The instance is live as soon as the constructor
    /// returns.
    /// </summary>
    public CollaborationClientHandler(TcpClient socket)
    {
        _socket = socket;
        _socket.SendBufferSize = 8192;
        _socket.ReceiveBufferSize = 8192;
        _stream = _socket.GetStream();

        ReceivingTask().Forget();
        SendingTask().Forget();
    }

    /// <summary>
    /// Connects synchronously to the host and port of the URI before starting the same two loops;
    /// the scheme and path are not used.
    /// </summary>
    public CollaborationClientHandler(string uri)
    {
        Uri address = new Uri(uri);
        _socket = new TcpClient(address.Host, address.Port);
        _socket.SendBufferSize = 8192;
        _socket.ReceiveBufferSize = 8192;
        _stream = _socket.GetStream();

        ReceivingTask().Forget();
        SendingTask().Forget();
    }

    public void Send(Collaboration_MessageA msg)
    {
        lock (this)
        {
            _sendingQueue.Enqueue(msg);
        }
    }

    /// <summary>
    /// Fills a missing initiatorId with the local id before serializing, so the message object
    /// itself is changed. Each message is written as one frame and flushed; a 300-byte payload gets
    /// length bytes 0, 0, 1, 44 and takes 308 bytes on the wire. This implementation never awaits
    /// and always returns true, so write errors come out as exceptions rather than a false result.
    /// </summary>
    public virtual async UniTask<bool> SendImmediate(List<Collaboration_MessageA> msgList)
    {
        foreach (var msg in msgList)
        {
            if (msg.initiatorId == null)
            {
                msg.initiatorId = CollaborationManager.current.myId;
            }

            byte[] srzBytes = Collaboration_MessageA.toBytes(msg);
            int payloadLength = srzBytes.Length;
            
            _payloadLength[0] = (byte)((payloadLength >> 24) & 0xff);  // Most significant byte
            _payloadLength[1] = (byte)((payloadLength >> 16) & 0xff);
            _payloadLength[2] = (byte)((payloadLength >> 8) & 0xff);
            _payloadLength[3] = (byte)(payloadLength & 0xff);
            
            // message payload format:
            // 1. start bytes (2)
            // 2. payload length of message (4)
            // 3. serialized message bytes
            // 4. end bytes (2)
            _stream.Write(_startBytes, 0, 2);
            _stream.Write(_payloadLength, 0, 4);
            _stream.Write(srzBytes, 0, srzBytes.Length);
            _stream.Write(_endBytes, 0, 2);
            _stream.Flush();
        }

        return true;
    }

    /// <summary>
    /// Polls every 50 ms while idle; otherwise it moves every queued message into msgList and sends
    /// them as one batch. On a false result the batch is kept and retried after 100 ms. Once more
    /// than 10 attempts in a row have failed, each further failure raises OnFailToSendMsg.
    /// </summary>
    protected async UniTask SendingTask()
    {
        System.Collections.Generic.List<Collaboration_MessageA> msgList = new List<Collaboration_MessageA>();
        
        while (!_isTerminated)
        {
            if (msgList.Count == 0 && _sendingQueue.Count == 0)
            {
                await Task.Delay(50);
                continue;
            }

            while (_sendingQueue.Count > 0)
            {
                lock (this)
                {
                    msgList.Add(_sendingQueue.Dequeue());
                }
            }

            if (await SendImmediate(msgList))
            {
                msgList.Clear();
                _sendFailCount = 0;
            }
            else
            {
                _sendFailCount++;
                if (_sendFailCount > 10)
                {
                    OnFailToSendMsg?.Invoke(this);
                }
                await Task.Delay(100);
            }
        }
    }
    
    protected async UniTask ReceivingTask()
    {
        // A buffer of 8,192,000 bytes, filled at most 8192 bytes per read. offset marks where the
        // current frame search starts, and payloadLen stays -1 until a header has been decoded.
        byte[] readBuffer = new byte[8192 * 1000];
        int readLen = 0;
        int payloadLen = -1;        // -1 : not the value
        int offset = 0;
        int curReadLen = 0;

        try
        {
            while (!_isTerminated)
            {
                // drop bytes already skipped before the current packet start when the buffer runs short
                if (offset > 0 && readLen + 8192 > readBuffer.Length)
                {
                    Array.Copy(readBuffer, offset, readBuffer, 0, readLen - offset);
                    readLen -= offset;
                    offset = 0;
                }

                // A read of zero bytes means the peer closed the stream; that stops both loops and
                // raises OnDisconnected. Bytes already buffered are still scanned once more.
                curReadLen = await _stream.ReadAsync(readBuffer, readLen, Math.Min(8192, readBuffer.Length - readLen));
                if (curReadLen > 0)
                {
                    readLen += curReadLen;
                }
                else
                {
                    _isTerminated = true;
                    OnDisconnected?.Invoke(this);
                }

                // At least 8 bytes past offset are needed before a header and an end marker can be
                // examined.
                while (readLen >= offset + 8 && (payloadLen == -1 || payloadLen <= readLen + offset))
                {
                    // find start pattern of packet
                    if (readBuffer[offset] != 250 || readBuffer[offset + 1] != 175)
                    {
                        // Steps forward to the next start marker. If none is found, offset stops
                        // at the last byte, the 8-byte check fails and the loop waits for more
                        // data.
                        while (offset < readLen - 1)
                        {
                            if (readBuffer[offset] == 250 && readBuffer[offset + 1] == 175)
                                break;
                            offset++;
                        }
                        continue;
                    }

                    payloadLen = 0;
                    payloadLen |= readBuffer[offset + 2] << 24;
                    payloadLen |= readBuffer[offset + 3] << 16;
                    payloadLen |= readBuffer[offset + 4] << 8;
                    payloadLen |= readBuffer[offset + 5];
                    // A negative length, or one too large for the buffer, cannot be a real header.
                    // The search moves on one byte instead of waiting for data that could never
                    // fit.
                    if (payloadLen < 0 || payloadLen > readBuffer.Length - 8)
                    {
                        // not a valid packet header, look for the next start pattern
                        payloadLen = -1;
                        offset++;
                        continue;
                    }
                    // The frame is not fully received yet, so offset is kept and more bytes are
                    // read.
                    if (readLen < payloadLen + 8 + offset)
                        break;

                    // A wrong end marker means the start bytes were part of other data, so the
                    // search restarts one byte later.
                    if (readBuffer[payloadLen + 6 + offset] != 175 || readBuffer[payloadLen + 7 + offset] != 250)
                    {
                        payloadLen = -1;
                        offset++;
                        continue;
                    }
                    byte[] tempbuffer = new byte[payloadLen];
                    Array.Copy(readBuffer, 6 + offset, tempbuffer, 0, payloadLen);
                    ParseBytesToMessage(tempbuffer);

                    // left buffer after current message packet
                    readLen -= payloadLen + 8 + offset;
                    // readLen now counts only the bytes after this frame, which are moved to the
                    // front through a temporary copy. With 320 bytes read and a 308-byte frame at
                    // offset 0, 12 bytes move to index 0, and the next search starts there.
                    if (readLen > 0)
                    {
                        tempbuffer = new byte[readLen];
                        Array.Copy(readBuffer, payloadLen + 8 + offset, tempbuffer, 0, readLen);
                        Array.Copy(tempbuffer, 0, readBuffer, 0, readLen);
                    }
                    payloadLen = -1;
                    offset = 0;
                }
            }
        }
        catch (Exception e)
        {
            // Any exception, including a message that fails to deserialize, ends the receive loop
            // and is reported as a disconnect before being logged.
            OnDisconnected?.Invoke(this);

            Debug.LogException(e);
        }
    }

    protected void ParseBytesToMessage(byte[] readBuffer)
    {
        // Wraps the decoded message with this handler so receivers know which connection it
        // arrived on.
        Collaboration_MessageA msg = Collaboration_MessageA.toMessage(readBuffer);
        OnReceiveMsg?.Invoke(new Collaboration_MessageW(this, msg));
    }

    public virtual void Terminate()
    {
        // Setting the flag stops each loop at its next check. Closing the TcpClient also closes
        // the stream the receive loop reads from.
        _isTerminated = true;
        _socket?.Close();
    }

}
