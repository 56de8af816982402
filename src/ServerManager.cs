/*
 * Talks to the game's server. SendRequest serializes a request with JsonUtility and posts it
 * through one shared HttpClient. A coroutine then polls the task each frame, so the callback or
 * error handler runs on Unity's main thread. The server address comes from a ServerSettings asset
 * on first use unless serverUrl was already set. The time helpers give whole seconds and the time
 * remaining until a given moment.
 */
using System;
using System.Collections;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace PRIDALIN.DQ2
{
    /// <summary>
    /// Where the game's server listens, from Resources/ServerSettings.json.
    /// </summary>
    public class ServerSettings : ScriptableObject
    {
        public string address = "http://127.0.0.1";
        public int port;

        public string Url
        {
            // A port of 8080 gives the address followed by :8080/.
            get { return address + ":" + port + "/"; }
        }
    }

    /// <summary>
    /// Posts requests to the game's server as JSON and hands the reply to the callback on the
    /// main thread, from a coroutine.
    /// </summary>
    public static class ServerManager
    {
        /// <summary>
        /// The server's address; from ServerSettings unless set.
        /// </summary>
        public static string serverUrl;

        private static readonly HttpClient _client = new HttpClient();

        private static string Url
        {
            get
            {
                // Loaded once and cached in serverUrl; an empty string counts as unset and
                // triggers a reload.
                if (string.IsNullOrEmpty(serverUrl))
                {
                    serverUrl = Resources.Load<ServerSettings>("ServerSettings").Url;
                }
                return serverUrl;
            }
        }

        /// <summary>
        /// On a failed request, or a reply that reports maintenance, an invalid session or high
        /// load, onError gets the reason; without onError it is logged.
        /// </summary>
        public static void SendRequest(AuthenticatedServerRequest request, Action<string> callback, Action<string> onError = null)
        {
            // The post starts here, before the coroutine that waits for it.
            Task<string> reply = Post(JsonUtility.ToJson(request));
            Game.StartCR(WaitForReply(request.function, reply, callback, onError));
        }

        private static async Task<string> Post(string json)
        {
            HttpResponseMessage response = await _client.PostAsync(Url, new StringContent(json, Encoding.UTF8, "application/json"));
            // A non-success status throws and faults the task, so WaitForReply reports it as an
            // error.
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync();
        }

        private static IEnumerator WaitForReply(string function, Task<string> reply, Action<string> callback, Action<string> onError)
        {
            while (!reply.IsCompleted)
            {
                yield return null;
            }
            // Checks run in order: request failure, then maintenance, invalid session and high
            // load; each check parses the reply into its own response type, where an absent flag
            // reads as false.
            string error = null;
            if (reply.IsFaulted)
            {
                // The innermost exception's message becomes the error text.
                error = reply.Exception.GetBaseException().Message;
            }
            else if (JsonUtility.FromJson<MaintenanceModeResponse>(reply.Result).inMaintenance)
            {
                error = "maintenance";
            }
            else if (JsonUtility.FromJson<InvalidSessionResponse>(reply.Result).invalidSession)
            {
                error = "invalid session";
            }
            else if (JsonUtility.FromJson<HighLoadResponse>(reply.Result).highLoad)
            {
                error = "high load";
            }
            if (error == null)
            {
                // The callback gets the raw JSON and parses it into its own response type.
                callback(reply.Result);
            }
            else if (onError != null)
            {
                onError(error);
            }
            else
            {
                Debug.LogError("[Server] " + function + " failed: " + error);
            }
        }

        public static long GetServerUnixTime()
        {
            // Seconds since the Unix epoch, read from the device's UTC clock.
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        public static TimeSpan GetTimeSpanUntil(long unixTime)
        {
            // Clamped at zero: a time 90 seconds ahead gives 90 seconds, and one already past
            // gives zero.
            return TimeSpan.FromSeconds(Math.Max(0L, unixTime - GetServerUnixTime()));
        }

        public static void SendToolModEquip(ToolInst tool, int toolModDefId)
        {
            EquipToolModRequest request = new EquipToolModRequest
            {
                function = "ToolService.EquipToolMod",
                toolId = tool.id,
                toolModDefId = toolModDefId
            };
            // The reply is ignored; with no onError given, a failure is only logged.
            SendRequest(request, jsonData => { });
        }
    }
}
