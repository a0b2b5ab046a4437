/*
 * Talks to the game server either over one TCP socket, read line by line on a background thread,
 * or by posting each request over HTTP. Every request is a Packet serialized to one JSON line and
 * stored under a per-client id so its answer can find its callback; a packet with id 0 is a server
 * push. The reader thread and the HTTP tasks only queue work, and NetManager's Update calls handOn
 * on the main thread to run listeners and callbacks, so these never run on network threads. close
 * stops the handing on and drops pending requests.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace taurus.client
{
    /// <summary>
    /// A client of the game server. Over TCP (host "ip:port") one socket is read on its own thread;
    /// over HTTP (host "http://ip:port/") each request is one POST. Each request and answer is a
    /// Packet. What arrives is queued and handed on by NetManager on the main thread.
    /// </summary>
    public class TaurusClient
    {
        private static readonly HttpClient http = new HttpClient();
        /// <summary>
        /// Shared by all clients, so each client gets a distinct id starting at 1, the key
        /// NetManager stores it under.
        /// </summary>
        private static int lastId;

        private readonly int id;
        private readonly string host;
        private readonly string game;
        private readonly ConnectionProtocol protocol;
        private readonly Dictionary<string, List<EventCallback>> listeners = new Dictionary<string, List<EventCallback>>();
        /// <summary>
        /// Filled by sendText and emptied on the main thread by answer, clearResponse and close, so
        /// it has to be concurrent.
        /// </summary>
        private readonly ConcurrentDictionary<int, Request> requests = new ConcurrentDictionary<int, Request>();
        /// <summary>
        /// Written by the network threads, read only by handOn.
        /// </summary>
        private readonly ConcurrentQueue<Action> received = new ConcurrentQueue<Action>();
        /// <summary>
        /// Lines sent before the TCP writer exists; this list is also the lock that guards writer.
        /// </summary>
        private readonly List<string> unsent = new List<string>();
        private TcpClient socket;
        private StreamWriter writer;
        private string session;
        private int lastRequest;
        private long pingTotal;
        private int pingCount;
        private volatile bool connected;
        private volatile bool closed;

        public TaurusClient(string host, string game, ConnectionProtocol protocol)
        {
            this.host = host;
            this.game = game;
            this.protocol = protocol;
            id = Interlocked.Increment(ref lastId);
            // Registered at once, so queued events are handed on even before connect is called.
            NetManager.addConnection(this);
        }

        public int getId()
        {
            return id;
        }

        public void addEventListener(string type, EventCallback listener)
        {
            if (!listeners.ContainsKey(type))
            {
                listeners[type] = new List<EventCallback>();
            }
            listeners[type].Add(listener);
        }

        public void connect()
        {
            if (protocol == ConnectionProtocol.Web)
            {
                // Over HTTP there is no socket: the client counts as connected at once.
                connected = true;
                raise("connect", SocketCode.Connect);
                return;
            }
            new Thread(run) { IsBackground = true }.Start();
        }

        private void run()
        {
            StreamReader reader;
            try
            {
                int colon = host.LastIndexOf(':');
                socket = new TcpClient();
                socket.Connect(host.Substring(0, colon), int.Parse(host.Substring(colon + 1)));
                reader = new StreamReader(socket.GetStream());
                // Flushing the queue and setting writer under the same lock that sendText takes
                // means a line is either queued and flushed here or written directly afterwards,
                // never lost, and queued lines go out before later ones.
                lock (unsent)
                {
                    // Requests sent before the socket was up go out first.
                    writer = new StreamWriter(socket.GetStream()) { AutoFlush = true };
                    unsent.ForEach(writer.WriteLine);
                    unsent.Clear();
                    connected = true;
                }
            }
            catch (Exception)
            {
                // A failed connect raises only ExceptionOnConnect, never Disconnect, and no
                // reading starts.
                raise("connect", SocketCode.ExceptionOnConnect);
                return;
            }
            raise("connect", SocketCode.Connect);
            try
            {
                // Each line is one packet; ReadLine returns null when the server closes the
                // stream, which ends the loop.
                for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
                {
                    receive(line);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                // The socket was closed, here or by the server.
            }
            connected = false;
            // A close made through close() ends the read loop silently; only a loss the client did
            // not ask for raises Disconnect.
            if (!closed)
            {
                raise("connect", SocketCode.Disconnect);
            }
        }

        /// <summary>
        /// Sends one request; the answer reaches callback (if any) with this Message, its
        /// textParam set to the answer's text.
        /// </summary>
        public Message sendText(string cmd, string text, Callback callback)
        {
            var msg = new Message { command = cmd, textParam = text };
            // Request ids start at 1 per client, so they never collide with id 0, which marks
            // pushes.
            int requestId = Interlocked.Increment(ref lastRequest);
            // Stored before the line is written, so an answer that comes back at once still finds
            // its request.
            requests[requestId] = new Request { message = msg, callback = callback, sentAt = Stopwatch.GetTimestamp() };
            string line = JsonSerializer.Serialize(new Packet { id = requestId, cmd = cmd, text = text, game = game, session = session });
            if (protocol == ConnectionProtocol.Web)
            {
                post(requestId, line);
                return msg;
            }
            lock (unsent)
            {
                if (writer != null)
                {
                    writer.WriteLine(line);
                }
                else
                {
                    unsent.Add(line);
                }
            }
            return msg;
        }

        private void post(int requestId, string line)
        {
            Task.Run(async () =>
            {
                try
                {
                    using (HttpResponseMessage response = await http.PostAsync(host, new StringContent(line)))
                    {
                        receive(await response.Content.ReadAsStringAsync());
                    }
                }
                catch (Exception e)
                {
                    // A request that got no answer is answered with code -1 and the error's text.
                    receive(JsonSerializer.Serialize(new Packet { id = requestId, code = -1, text = e.Message }));
                }
            });
        }

        private void receive(string line)
        {
            // System.Text.Json matches property names case-sensitively by default, so the
            // lower-case keys on the wire map onto these lower-case properties. This runs on a
            // network thread and only enqueues.
            Packet packet = JsonSerializer.Deserialize<Packet>(line);
            if (packet.id == 0)
            {
                var msg = new Message { command = packet.cmd, textParam = packet.text };
                received.Enqueue(() => dispatch("onevent", new Event("msg", msg)));
                return;
            }
            // The time is taken on arrival, not when handOn runs, so the wait for the next frame
            // is not counted in the ping.
            long answeredAt = Stopwatch.GetTimestamp();
            received.Enqueue(() => answer(packet, answeredAt));
        }

        private void answer(Packet packet, long answeredAt)
        {
            // Requests dropped by clearResponse are not answered.
            if (!requests.TryRemove(packet.id, out Request request))
            {
                return;
            }
            // Milliseconds are truncated: a 35.7 ms round trip adds 35.
            pingTotal += (long)Stopwatch.GetElapsedTime(request.sentAt, answeredAt).TotalMilliseconds;
            pingCount++;
            if (request.callback != null)
            {
                // The answer's text replaces textParam on the very Message that sendText returned.
                request.message.textParam = packet.text;
                request.callback(new MessageResponse { messageData = request.message, returnCode = packet.code });
            }
        }

        private void raise(string type, SocketCode code)
        {
            received.Enqueue(() => dispatch(type, new Event("code", code)));
        }

        private void dispatch(string type, Event evt)
        {
            if (!listeners.TryGetValue(type, out List<EventCallback> list))
            {
                return;
            }
            // A copy, so a listener may add listeners for the same type while it is being called.
            foreach (EventCallback listener in list.ToArray())
            {
                listener(evt);
            }
        }

        /// <summary>
        /// Runs on the main thread: calls the listeners and callbacks for what has arrived.
        /// </summary>
        internal void handOn()
        {
            // Once closed, anything still queued is left unrun.
            while (!closed && received.TryDequeue(out Action action))
            {
                action();
            }
        }

        internal void close()
        {
            closed = true;
            connected = false;
            // Pending requests are dropped, so answers still in flight are ignored by answer.
            requests.Clear();
            socket?.Close();
        }

        public void clearResponse()
        {
            requests.Clear();
        }

        public string getSession()
        {
            return session;
        }

        public void setSession(string value)
        {
            session = value;
        }

        /// <summary>
        /// The mean round trip, in milliseconds, of the answered requests.
        /// </summary>
        public int getAveragePingTime()
        {
            // Integer division: 70 ms over 3 answers gives 23; with no answers it is 0 instead of
            // dividing by zero.
            return pingCount == 0 ? 0 : (int)(pingTotal / pingCount);
        }

        public bool isConnected()
        {
            return connected;
        }

        private class Request
        {
            public Message message;
            public Callback callback;
            public long sentAt;
        }
    }
}
