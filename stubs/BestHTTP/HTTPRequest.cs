// Stand-in for BestHTTP (HTTP client): a real GET on a background task, its callback run on the main thread in a later frame.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP {
    public delegate void OnRequestFinishedDelegate(HTTPRequest req, HTTPResponse resp);

    public class HTTPResponse {
        public string DataAsText { get; internal set; }
    }

    public class HTTPRequest {
        /// <summary>
        /// All requests share one client with a fixed 10 s timeout. BestHTTP lets each HTTPRequest
        /// set its own Timeout.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        static Runner runner;
        readonly OnRequestFinishedDelegate callback;

        public Uri Uri { get; }

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) {
            Uri = uri;
            this.callback = callback;
        }

        // resp is null on any failure (network, timeout).
        public void Send() {
            if (runner == null) runner = new GameObject("[BestHTTP]").AddComponent<Runner>();
            var r = runner;
            int frame = Time.frameCount + 1;
            Task.Run(async () => {
                HTTPResponse resp = null;
                try {
                    using var m = await client.GetAsync(Uri);
                    resp = new HTTPResponse { DataAsText = await m.Content.ReadAsStringAsync() };
                } catch (Exception) { }
                r.finished.Enqueue((this, resp, frame));
            });
        }

        sealed class Runner : MonoBehaviour {
            internal readonly ConcurrentQueue<(HTTPRequest req, HTTPResponse resp, int frame)> finished = new ConcurrentQueue<(HTTPRequest, HTTPResponse, int)>();
            readonly List<(HTTPRequest req, HTTPResponse resp, int frame)> ready = new List<(HTTPRequest, HTTPResponse, int)>();

            void Update() {
                while (finished.TryDequeue(out var f)) ready.Add(f);
                foreach (var f in ready.ToArray()) {
                    if (f.frame > Time.frameCount) continue;
                    ready.Remove(f);
                    try { f.req.callback?.Invoke(f.req, f.resp); } catch (Exception e) { PlayerLoop.Report(e); }
                }
            }
        }
    }
}
