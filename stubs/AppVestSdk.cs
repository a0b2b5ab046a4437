// Stand-in for the AppVest Android SDK (Java class com.cf.msc.sdk.AppVest, reached through
// AndroidJavaObject). The relay address it answers is a setting: relayIp defaults to this
// machine's loopback, and relayPort 0 means the port that was asked for.
namespace com.cf.msc.sdk
{
    public class AppVest
    {
        public static string relayIp = "127.0.0.1";
        public static int relayPort;

        public static int init(string accesskey, string uuid)
        {
            return 0;
        }

        public static ServerAddress getServerIPAndPort(string host, int port)
        {
            return new ServerAddress(relayIp, relayPort != 0 ? relayPort : port);
        }

        public static string getClientIP()
        {
            return "127.0.0.1";
        }
    }

    public class ServerAddress
    {
        private readonly string ip;
        private readonly java.lang.Integer port;

        public ServerAddress(string ip, int port)
        {
            this.ip = ip;
            this.port = new java.lang.Integer(port);
        }

        public string getServerIp()
        {
            return ip;
        }

        public java.lang.Integer getServerPort()
        {
            return port;
        }
    }
}

namespace java.lang
{
    public class Integer
    {
        private readonly int value;

        public Integer(int value)
        {
            this.value = value;
        }

        public int intValue()
        {
            return value;
        }
    }
}
