// Stand-in for the Unity engine (UnityEngine): WWW and WWWForm, a real HTTP request (HttpClient); hosts rewritten by WWW.HostOverrides, nothing but the loopback reached.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly StringBuilder _body = new StringBuilder();

        public void AddField(string fieldName, string value)
        {
            if (_body.Length > 0) _body.Append('&');
            _body.Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value ?? ""));
        }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        public byte[] data { get { return Encoding.UTF8.GetBytes(_body.ToString()); } }
        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }
    }

    public class WWW : CustomYieldInstruction
    {
        public static Dictionary<string, string> HostOverrides = new Dictionary<string, string>();
        const int TimeoutSeconds = 30;
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        static WWW()
        {
            EngineHost.OnReset(() => HostOverrides = new Dictionary<string, string>());
        }

        readonly object _lock = new object();
        readonly Task _task;
        volatile bool _done;
        byte[] _bytes = new byte[0];
        string _error;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            string target;
            try { target = Rewrite(url); }
            catch (UriFormatException) { Finish(null, "Malformed URL"); return; }
            // A target that is not loopback after rewriting fails here with this error and no
            // request is sent, where Unity would contact the host.
            if (!IsLoopback(target)) { Finish(null, "Cannot resolve destination host"); return; }
            var request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, target);
            if (postData != null)
            {
                string type;
                request.Content = new ByteArrayContent(postData);
                request.Content.Headers.TryAddWithoutValidation("Content-Type",
                    headers != null && headers.TryGetValue("Content-Type", out type) ? type : "application/x-www-form-urlencoded");
            }
            if (headers != null)
                foreach (var h in headers)
                    if (h.Key != "Content-Type") request.Headers.TryAddWithoutValidation(h.Key, h.Value);
            _task = Task.Run(() => Send(request));
        }

        async Task Send(HttpRequestMessage request)
        {
            try
            {
                using (var response = await client.SendAsync(request).ConfigureAwait(false))
                {
                    var body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    int code = (int)response.StatusCode;
                    Finish(body, code >= 200 && code < 300 ? null : code + " " + response.ReasonPhrase);
                }
            }
            catch (Exception e)
            {
                Finish(null, e is HttpRequestException ? "Cannot connect to destination host" : e.Message);
            }
        }

        void Finish(byte[] body, string error)
        {
            lock (_lock)
            {
                if (_done) return;
                _bytes = body ?? new byte[0];
                _error = error;
                _done = true;
            }
        }

        static string Rewrite(string url)
        {
            var uri = new Uri(url);
            string baseUrl;
            if (!HostOverrides.TryGetValue(uri.Host, out baseUrl)) return url;
            return baseUrl.TrimEnd('/') + uri.PathAndQuery;
        }

        static bool IsLoopback(string url)
        {
            var uri = new Uri(url);
            IPAddress ip;
            return uri.IsLoopback || (IPAddress.TryParse(uri.Host, out ip) && IPAddress.IsLoopback(ip));
        }

        public string url { get; private set; }
        public bool isDone { get { return _done; } }
        public string error { get { return _done ? _error : null; } }
        public byte[] bytes { get { return _done ? _bytes : new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }

        public override bool keepWaiting
        {
            get
            {
                // This blocks the calling thread for up to 30 seconds waiting for the request and
                // then records a timeout, where Unity polls keepWaiting once a frame without
                // blocking.
                if (!_done && _task != null && !_task.Wait(TimeSpan.FromSeconds(TimeoutSeconds)))
                    Finish(null, "Request timeout");
                return !isDone;
            }
        }
    }
}
