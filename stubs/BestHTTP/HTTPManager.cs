// Stand-in for BestHTTP (a bought Unity plug-in): SendRequest does a real GET on a worker thread;
// as in Unity, the callback runs on the main thread, handed on by an updater object's Update.
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public enum HTTPRequestStates
    {
        Initial,
        Processing,
        Finished,
        Error
    }

    public class HTTPResponse
    {
        internal HTTPResponse(int statusCode, byte[] data)
        {
            StatusCode = statusCode;
            Data = data;
        }

        public int StatusCode { get; }

        public bool IsSuccess
        {
            get { return StatusCode >= 200 && StatusCode < 300; }
        }

        public byte[] Data { get; }
    }

    public class HTTPRequest
    {
        internal OnRequestFinishedDelegate callback;

        public HTTPRequestStates State { get; internal set; }

        public HTTPResponse Response { get; internal set; }
    }

    public static class HTTPManager
    {
        private static readonly HttpClient client = new HttpClient();
        private static readonly ConcurrentQueue<HTTPRequest> finished = new ConcurrentQueue<HTTPRequest>();
        private static HTTPUpdateDelegator updater;

        public static HTTPRequest SendRequest(string url, OnRequestFinishedDelegate callback)
        {
            if (updater == null)
                updater = new GameObject("HTTP Update Delegator").AddComponent<HTTPUpdateDelegator>();
            var request = new HTTPRequest { callback = callback, State = HTTPRequestStates.Processing };
            Task.Run(async () =>
            {
                try
                {
                    using (HttpResponseMessage response = await client.GetAsync(url))
                        request.Response = new HTTPResponse((int)response.StatusCode, await response.Content.ReadAsByteArrayAsync());
                    request.State = HTTPRequestStates.Finished;
                }
                catch (Exception)
                {
                    request.State = HTTPRequestStates.Error;
                }
                finished.Enqueue(request);
            });
            return request;
        }

        internal static void HandOn()
        {
            while (finished.TryDequeue(out HTTPRequest request))
                request.callback(request, request.Response);
        }
    }

    public class HTTPUpdateDelegator : MonoBehaviour
    {
        void Update()
        {
            HTTPManager.HandOn();
        }
    }
}
