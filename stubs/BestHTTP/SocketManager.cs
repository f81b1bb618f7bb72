// Replacement for the BestHTTP plug-in's Socket.IO part, on the SocketIOClient package. Event
// handlers run on the main thread (the engine's SynchronizationContext), as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BestHTTP.SocketIO.Events;
using SocketIOClient.Transport;

namespace BestHTTP.SocketIO
{
    public class SocketManager
    {
        public enum States { Opening, Open, Closed }

        private readonly SocketIOClient.SocketIO client;

        public States State { get; private set; }
        public Socket Socket { get; } = new Socket();

        /// <summary>Connects at once to the address it is given (ws:// or http://, with its path).</summary>
        public SocketManager(Uri uri)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            var address = new UriBuilder(uri) { Scheme = uri.Scheme == "wss" ? "https" : uri.Scheme == "ws" ? "http" : uri.Scheme, Path = "" }.Uri;
            client = new SocketIOClient.SocketIO(address, new SocketIOClient.SocketIOOptions
            {
                Path = uri.AbsolutePath.TrimEnd('/'),
                Transport = TransportProtocol.WebSocket,
            });
            client.OnConnected += (sender, e) => State = States.Open;
            client.OnDisconnected += (sender, e) => State = States.Closed;
            client.OnAny((eventName, response) =>
            {
                var args = Enumerable.Range(0, response.Count).Select(i => response.GetValue(i).GetRawText());
                var packet = new Packet("[" + string.Join(",", new[] { System.Text.Json.JsonSerializer.Serialize(eventName) }.Concat(args)) + "]");
                if (context != null) context.Post(_ => Socket.Dispatch(eventName, packet), null);
                else Socket.Dispatch(eventName, packet);
            });
            State = States.Opening;
            client.ConnectAsync().ContinueWith(t => UnityEngine.Debug.LogWarning("Socket.IO connection failed: " + t.Exception?.GetBaseException().Message),
                System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
        }

        public void Close()
        {
            State = States.Closed;
            client.DisconnectAsync();
        }
    }

    public class Socket
    {
        private readonly Dictionary<string, List<SocketIOCallback>> callbacks = new Dictionary<string, List<SocketIOCallback>>();

        public void On(string eventName, SocketIOCallback callback)
        {
            if (!callbacks.TryGetValue(eventName, out var list))
                callbacks[eventName] = list = new List<SocketIOCallback>();
            list.Add(callback);
        }

        internal void Dispatch(string eventName, Packet packet)
        {
            if (!callbacks.TryGetValue(eventName, out var list)) return;
            foreach (SocketIOCallback callback in list.ToArray())
            {
                try
                {
                    callback(this, packet);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
        }
    }

    public class Packet
    {
        /// <summary>The raw event text: a JSON array of the event name and its arguments.</summary>
        public string Payload { get; }

        public Packet(string payload)
        {
            Payload = payload;
        }

        /// <summary>The payload without the event name and without the surrounding brackets, so a
        /// single argument reads as its own JSON (the game always passes removeArrayMarks: true).</summary>
        public string RemoveEventName(bool removeArrayMarks)
        {
            using var document = System.Text.Json.JsonDocument.Parse(Payload);
            return string.Join(",", document.RootElement.EnumerateArray().Skip(1).Select(e => e.GetRawText()));
        }
    }
}

namespace BestHTTP.SocketIO.Events
{
    public delegate void SocketIOCallback(Socket socket, Packet packet, params object[] args);
}
