// Engine stand-in: replaces UnityEngine's WWW and WWWForm (real HTTP requests made in the background) for running the game's scripts outside the engine.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
    }

    /// <summary>
    /// A form POST (application/x-www-form-urlencoded) run on a background task. isDone turns true when the response or the
    /// failure is in; error is null on success, else the failure or "status reason" for an HTTP error.
    /// The host waits at each frame's start for requests made earlier, so a run repeats frame for frame.
    /// </summary>
    public sealed class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        readonly Task task;
        byte[] body = new byte[0];
        string failure;
        public readonly string url;

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new FormUrlEncodedContent(form.fields) };
            task = Run(request);
            Runtime.WebRequestStarted(this);
        }

        async Task Run(HttpRequestMessage request)
        {
            try
            {
                using var response = await client.SendAsync(request, cancel.Token).ConfigureAwait(false);
                body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode) failure = $"{(int)response.StatusCode} {response.ReasonPhrase}";
            }
            catch (OperationCanceledException) when (cancel.IsCancellationRequested) { failure = "aborted"; }
            catch (Exception e) { failure = e.InnerException?.Message ?? e.Message; }
        }

        internal bool Wait(TimeSpan timeout) => task.Wait(timeout);
        public bool isDone => task.IsCompleted;
        public string error => isDone ? failure : null;
        public byte[] bytes => isDone ? body : new byte[0];
        public void Dispose() { if (!isDone) cancel.Cancel(); }
    }
}
