// Stand-in for the ghost-share game server: keeps uploaded ghosts in memory under new ids and hands them back (HTTP on 127.0.0.1).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace GhostServer
{
    public class GhostShareServer
    {
        public const string GhostPath = "/bestrallyshare/Rally.php";
        const string IdChars = "abcdefghijklmnopqrstuvwxyz0123456789";
        const int IdLength = 6;

        readonly Dictionary<string, string> _ghosts = new Dictionary<string, string>();
        readonly Random _random = new Random();
        readonly Action<string> _log;
        HttpListener _listener;
        Task _loop;

        public GhostShareServer(Action<string> log = null) { _log = log; }

        // "http://127.0.0.1:<port>", the base to put in WWW.HostOverrides.
        public string BaseUrl { get; private set; }

        public void Start(int port)
        {
            BaseUrl = "http://127.0.0.1:" + port;
            _listener = new HttpListener();
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            _loop = Task.Run(Serve);
        }

        public void Stop()
        {
            if (_listener == null) return;
            _listener.Close();
            try { _loop.Wait(); } catch (AggregateException) { }
            _listener = null;
        }

        async Task Serve()
        {
            var listener = _listener;
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync().ConfigureAwait(false); }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException) { return; }
                try { Handle(context); }
                catch (Exception e) { Log("request failed: " + e.Message); }
            }
        }

        void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            if (request.Url.AbsolutePath != GhostPath) { Answer(context, 404, "not found"); return; }
            if (request.HttpMethod == "POST")
            {
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                var ghost = HttpUtility.ParseQueryString(body)["g"];
                if (string.IsNullOrEmpty(ghost)) { Log("upload without a ghost"); Answer(context, 200, "error"); return; }
                var id = Store(ghost);
                Log("stored ghost " + id + " (" + ghost.Length + " chars)");
                Answer(context, 200, id);
                return;
            }
            var wanted = request.QueryString["f"];
            string found;
            lock (_ghosts) _ghosts.TryGetValue(wanted ?? "", out found);
            Log(found != null ? "sent ghost " + wanted : "no ghost " + wanted);
            Answer(context, 200, found ?? "error");
        }

        string Store(string ghost)
        {
            lock (_ghosts)
            {
                string id;
                do
                {
                    var chars = new char[IdLength];
                    for (int i = 0; i < chars.Length; i++) chars[i] = IdChars[_random.Next(IdChars.Length)];
                    id = new string(chars);
                } while (_ghosts.ContainsKey(id));
                _ghosts[id] = ghost;
                return id;
            }
        }

        static void Answer(HttpListenerContext context, int status, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        void Log(string message) { if (_log != null) _log(message); }
    }
}
