using System.Collections.Generic;

namespace taurus.client
{
    public enum ConnectionProtocol
    {
        Tcp = 0,
        Web = 1
    }

    /// <summary>
    /// The "code" of a "connect" event.
    /// </summary>
    public enum SocketCode
    {
        Connect = 0,
        ExceptionOnConnect = 1,
        Disconnect = 2
    }

    public delegate void EventCallback(Event evt);

    public delegate void Callback(MessageResponse response);

    public class Message
    {
        public string command;

        public string textParam;

        /// <summary>
        /// The sender's own value; it comes back with the answer.
        /// </summary>
        public object data;
    }

    public class MessageResponse
    {
        public Message messageData;

        public int returnCode;
    }

    public class Event
    {
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        internal Event(string key, object value)
        {
            parameters[key] = value;
        }

        public object getParameter(string key)
        {
            return parameters.TryGetValue(key, out object value) ? value : null;
        }
    }

    /// <summary>
    /// One request or answer on the wire, a line of JSON. Id 0 marks what the server pushes unasked.
    /// </summary>
    internal class Packet
    {
        public int id { get; set; }

        public string cmd { get; set; }

        public int code { get; set; }

        public string text { get; set; }

        public string game { get; set; }

        public string session { get; set; }
    }
}
