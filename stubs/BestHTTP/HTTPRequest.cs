// Replacement for the BestHTTP plug-in's HTTP part: requests are sent for real with HttpClient and
// the callback runs on the main thread (the engine's SynchronizationContext), as in Unity.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BestHTTP.Authentication;
using BestHTTP.Forms;

namespace BestHTTP
{
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    /// <summary>
    /// Only two methods exist here, whereas BestHTTP's enum also has Head, Put, Delete, Patch and
    /// others.
    /// </summary>
    public enum HTTPMethods { Get, Post }

    public enum HTTPRequestStates { Queued, Processing, Finished, Error }

    public class HTTPRequest
    {
        private static readonly HttpClient client = new HttpClient();

        private readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        private readonly List<(string name, byte[] data, string fileName)> binaries = new List<(string, byte[], string)>();

        public Uri Uri { get; }
        public HTTPMethods MethodType { get; }
        public OnRequestFinishedDelegate Callback { get; }
        public Credentials Credentials { get; set; }
        public HTTPFormUsage FormUsage { get; set; }
        public bool UseStreaming { get; set; }
        public int StreamFragmentSize { get; set; } = 4 * 1024;
        public bool DisableCache { get; set; }
        public HTTPRequestStates State { get; private set; }

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback) { }

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = methodType;
            Callback = callback;
        }

        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));

        public void AddBinaryData(string fieldName, byte[] content, string fileName) => binaries.Add((fieldName, content, fileName));

        public HTTPRequest Send()
        {
            State = HTTPRequestStates.Queued;
            SynchronizationContext context = SynchronizationContext.Current;
            Task.Run(async () =>
            {
                HTTPResponse response = null;
                try
                {
                    State = HTTPRequestStates.Processing;
                    using HttpResponseMessage message = await client.SendAsync(BuildMessage());
                    response = new HTTPResponse(await message.Content.ReadAsByteArrayAsync());
                    State = HTTPRequestStates.Finished;
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogWarning("Request to " + Uri + " failed: " + e.Message);
                    State = HTTPRequestStates.Error;
                }
                if (response == null || !UseStreaming)
                {
                    Deliver(context, response, null, true);
                    return;
                }
                int size = Math.Max(1, StreamFragmentSize);
                // Unlike BestHTTP, which hands fragments over as they arrive, this stub reads the
                // whole body first and then cuts it into StreamFragmentSize pieces. A 10000-byte
                // body with 4096 gives pieces of 4096, 4096 and 1808 bytes, with the last one
                // marked finished. An empty body still makes one call, with no fragments and
                // finished set.
                for (int offset = 0; offset < response.Data.Length || offset == 0; offset += size)
                {
                    byte[] fragment = response.Data.AsSpan(offset, Math.Min(size, response.Data.Length - offset)).ToArray();
                    Deliver(context, response, fragment, offset + size >= response.Data.Length);
                }
            });
            return this;
        }

        private HttpRequestMessage BuildMessage()
        {
            var message = new HttpRequestMessage(new HttpMethod(MethodType.ToString().ToUpperInvariant()), Uri);
            if (Credentials != null)
                message.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(Credentials.UserName + ":" + Credentials.Password)));
            // Here DisableCache only adds a no-cache request header, whereas BestHTTP uses the
            // flag to bypass its own local response cache.
            if (DisableCache)
                message.Headers.CacheControl = new CacheControlHeaderValue { NoCache = true };
            if (binaries.Count > 0 || FormUsage == HTTPFormUsage.Multipart)
            {
                var form = new MultipartFormDataContent();
                foreach (var field in fields)
                    form.Add(new StringContent(field.Value ?? ""), field.Key);
                foreach (var binary in binaries)
                    form.Add(new ByteArrayContent(binary.data), binary.name, binary.fileName);
                message.Content = form;
            }
            else if (fields.Count > 0)
            {
                message.Content = new FormUrlEncodedContent(fields);
            }
            return message;
        }

        private void Deliver(SynchronizationContext context, HTTPResponse response, byte[] fragment, bool last)
        {
            void Run()
            {
                if (response != null && UseStreaming)
                {
                    response.SetFragment(fragment, last);
                }
                try
                {
                    Callback?.Invoke(this, response);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
            if (context != null) context.Post(_ => Run(), null);
            else Run();
        }
    }

    public class HTTPResponse
    {
        private List<byte[]> fragments;

        public byte[] Data { get; }
        public string DataAsText => Encoding.UTF8.GetString(Data);
        public bool IsStreamingFinished { get; private set; }

        public HTTPResponse(byte[] data)
        {
            Data = data;
        }

        internal void SetFragment(byte[] fragment, bool last)
        {
            fragments = fragment == null || fragment.Length == 0 ? null : new List<byte[]> { fragment };
            IsStreamingFinished = last;
        }

        /// <summary>The fragments received since the last call, or null when there are none.</summary>
        public List<byte[]> GetStreamedFragments()
        {
            List<byte[]> result = fragments;
            fragments = null;
            return result;
        }
    }
}

namespace BestHTTP.Forms
{
    public enum HTTPFormUsage { Automatic, Multipart }
}

namespace BestHTTP.Authentication
{
    public class Credentials
    {
        public string UserName { get; }
        public string Password { get; }

        public Credentials(string userName, string password)
        {
            UserName = userName;
            Password = password;
        }
    }
}
