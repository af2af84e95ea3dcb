// Stand-in for the engine socket.io plugin's SocketIOComponent and SocketIOEvent: a real socket.io
// client (NuGet SocketIOClient) to the server at `url` (setting PARTY_SERVER_URL, default this
// machine's port 3000). Events arrive on the client's threads and are handed to the handlers on the
// main thread, in Update. "open" and "connect" are raised when connected, "close" and "disconnect"
// when the connection ends.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using UnityEngine;

namespace SocketIO
{
    public class SocketIOEvent
    {
        public string name;
        public JSONObject data;

        public SocketIOEvent(string name, JSONObject data)
        {
            this.name = name;
            this.data = data;
        }
    }

    public class SocketIOComponent : MonoBehaviour
    {
        public enum EnvironmentType { Production, Development }

        public string url = System.Environment.GetEnvironmentVariable("PARTY_SERVER_URL") ?? "http://127.0.0.1:3000";
        public EnvironmentType Environment = EnvironmentType.Production;

        private SocketIOClient.SocketIO _Client;
        private Task _Sending = Task.CompletedTask;
        private readonly ConcurrentQueue<SocketIOEvent> _Received = new ConcurrentQueue<SocketIOEvent>();
        private readonly Dictionary<string, List<Action<SocketIOEvent>>> _Handlers = new Dictionary<string, List<Action<SocketIOEvent>>>();

        public bool IsConnected => _Client != null && _Client.Connected;

        public void Connect()
        {
            if (IsConnected) return;
            Drop(_Client);

            var client = new SocketIOClient.SocketIO(new Uri(url), new SocketIOClient.SocketIOOptions { Reconnection = false });
            client.OnConnected += (sender, e) => Raise(client, "open", "connect");
            client.OnDisconnected += (sender, reason) => Raise(client, "close", "disconnect");
            client.OnAny((name, context) =>
            {
                if (client != _Client) return Task.CompletedTask;
                // RawText is the packet's array: the event name, then its arguments.
                JsonArray packet = JsonNode.Parse(context.RawText).AsArray();
                _Received.Enqueue(new SocketIOEvent(name, packet.Count > 1 ? JSONObject.FromNode(packet[1]) : new JSONObject()));
                return Task.CompletedTask;
            });
            _Client = client;
            Then(client.ConnectAsync);
        }

        public void Close()
        {
            SocketIOClient.SocketIO client = _Client;
            if (client == null) return;
            if (client.Connected) Raise(client, "close", "disconnect");
            _Client = null;
            Drop(client);
        }

        public void On(string name, Action<SocketIOEvent> handler)
        {
            if (!_Handlers.TryGetValue(name, out List<Action<SocketIOEvent>> list)) _Handlers[name] = list = new List<Action<SocketIOEvent>>();
            list.Add(handler);
        }

        public void Off(string name, Action<SocketIOEvent> handler)
        {
            if (_Handlers.TryGetValue(name, out List<Action<SocketIOEvent>> list)) list.Remove(handler);
        }

        public void Emit(string name) => Send(name, null);

        public void Emit(string name, JSONObject data) => Send(name, data);

        private void Update()
        {
            while (_Received.TryDequeue(out SocketIOEvent e))
            {
                if (!_Handlers.TryGetValue(e.name, out List<Action<SocketIOEvent>> list)) continue;
                foreach (Action<SocketIOEvent> handler in list.ToArray()) handler(e);
            }
        }

        private void OnDestroy()
        {
            Drop(_Client);
            _Client = null;
        }

        // Connecting, emits and closing go out one after another, in the order the game made them.
        private void Send(string name, JSONObject data)
        {
            SocketIOClient.SocketIO client = _Client;
            if (client == null) return;
            object[] args = data == null ? Array.Empty<object>() : new object[] { data.ToNode() };
            Then(() => client.EmitAsync(name, args));
        }

        // Only the current client's events are raised: a closed or replaced one says nothing more.
        private void Raise(SocketIOClient.SocketIO client, string first, string second)
        {
            if (client != _Client) return;
            _Received.Enqueue(new SocketIOEvent(first, new JSONObject()));
            _Received.Enqueue(new SocketIOEvent(second, new JSONObject()));
        }

        private void Drop(SocketIOClient.SocketIO client)
        {
            if (client == null) return;
            Then(client.DisconnectAsync);
            Then(() => Task.Run(client.Dispose));
        }

        // A failed step (no server, a closed connection) ends only that step.
        private void Then(Func<Task> step)
        {
            _Sending = _Sending.ContinueWith(_ => step()).Unwrap().ContinueWith(t => _ = t.Exception);
        }
    }
}
