/*
 * Connects to a Build Together peer through the relay service over HTTP. The constructor starts a
 * polling loop and a sending loop in the background. SendImmediate posts each message as JSON
 * wrapping the Base64 of its UTF-8 JSON bytes. The polling loop fetches the actions newer than
 * _lastUpdatedAt every 200 ms and passes their decoded bytes to ParseBytesToMessage. One
 * HttpClient is shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Script.Collaboration.RelayServiceResponse;
using UnityEngine;
using Task = System.Threading.Tasks.Task;

/// <summary>
/// A Build Together connection through the relay service, for builders who cannot reach each other
/// directly: messages are posted to one address as Base64 payloads, and the other side's are listed
/// from another, those newer than the last one seen.
/// </summary>
public class CollaborationWebClientHandler : CollaborationClientHandler
{
    /// <summary>
    /// The check is failCount &gt; 10, so the eleventh failed read in a row ends the connection, at
    /// least 11 × 200 ms = 2.2 s after the first failure.
    /// </summary>
    private const int k_PollingIntervalMs = 200;
    private const int k_MaxFailCount = 10;

    private static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

    private readonly string _putActionUri;
    private readonly string _listActionsUri;
    /// <summary>
    /// The newest action time handled so far. Both the query and the filter use it, so each action
    /// is handled once even if the relay returns older ones.
    /// </summary>
    private DateTime _lastUpdatedAt;

    public CollaborationWebClientHandler(string putActionUri, string listActionsUri, DateTime serverDateTime)
    {
        _putActionUri = putActionUri;
        _listActionsUri = listActionsUri;
        _lastUpdatedAt = serverDateTime;

        PollingTask().Forget();
        SendingTask().Forget();
    }

    public override async UniTask<bool> SendImmediate(List<Collaboration_MessageA> msgList)
    {
        try
        {
            foreach (var msg in msgList)
            {
                // A message with no sender gets this builder's id from
                // CollaborationManager.current before it is encoded.
                if (msg.initiatorId == null)
                    msg.initiatorId = CollaborationManager.current.myId;

                string body = JsonConvert.SerializeObject(new { Payload = Convert.ToBase64String(Collaboration_MessageA.toBytes(msg)) });
                // Messages are posted one at a time in list order; the first status that is not a
                // success stops the rest and returns false.
                using (var response = await s_client.PostAsync(_putActionUri, new StringContent(body, Encoding.UTF8, "application/json")))
                {
                    if (!response.IsSuccessStatusCode)
                        return false;
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("Failed to send to the relay service: " + e.Message);
            // Exceptions such as a request timeout are logged and turned into false.
            return false;
        }
        return true;
    }

    /// <summary>
    /// Too many failed reads in a row count as a lost connection.
    /// </summary>
    private async UniTask PollingTask()
    {
        int failCount = 0;
        while (!_isTerminated)
        {
            try
            {
                // The time is written in the round-trip "o" format and escaped, because it
                // contains characters such as ':' and '+'.
                string uri = _listActionsUri + "&after=" + Uri.EscapeDataString(_lastUpdatedAt.ToString("o"));
                // A body of JSON null gives no array, which is treated as no actions.
                var actions = JsonConvert.DeserializeObject<ActionResponse[]>(await s_client.GetStringAsync(uri)) ?? new ActionResponse[0];
                // Actions are handled oldest first. _lastUpdatedAt moves forward with each one, so
                // if a later action throws, those before it are not fetched again.
                foreach (var action in actions.Where(a => a.UpdatedAt > _lastUpdatedAt).OrderBy(a => a.UpdatedAt))
                {
                    _lastUpdatedAt = action.UpdatedAt;
                    ParseBytesToMessage(Convert.FromBase64String(action.Payload));
                }
                // Only consecutive failures count toward the limit; any successful read resets the
                // count.
                failCount = 0;
            }
            catch (Exception e)
            {
                Debug.LogWarning("Failed to read from the relay service: " + e.Message);
                if (++failCount > k_MaxFailCount)
                {
                    _isTerminated = true;
                    OnDisconnected?.Invoke(this);
                    break;
                }
            }
            await Task.Delay(k_PollingIntervalMs);
        }
    }
}
