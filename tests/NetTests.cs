/*
 * Runs LuaNetClient against a GameServer that the static constructor starts once, on one free port
 * for TCP and one for HTTP. Each test instance gets a fresh Lua state whose globals record the
 * connect code, the last pushed event and the number of callbacks, while onCallback hands each
 * answer on to the function given with Send. VerCheck flags and the AppVest relay port are static,
 * so tests set them back when done.
 */
using System;
using System.Threading;
using LuaInterface;
using taurus.unity;
using UnityEngine;
using Xunit;

public class NetTests
{
    private static readonly int tcpPort = UtilsTests.FreePort(), httpPort = UtilsTests.FreePort();
    private readonly LuaState lua = Host.Lua(@"
        net = {}
        answers = 0
        function onConnect(obj, code) connectCode = code end
        function onEvent(obj, cmd, text) event = cmd .. ':' .. text end
        function onCallback(obj, cmd, code, text, cb) answers = answers + 1 cb(obj == net, cmd, code, text) end
        function reply(isNet, cmd, code, text) replied = tostring(isNet) .. ' ' .. cmd .. ' ' .. code .. ' ' .. text end");

    static NetTests()
    {
        GameServer.Start(tcpPort, httpPort);
    }

    private LuaNetClient Client(string host, int protocol, bool gff = false, bool dxygff = false)
    {
        VerCheck.Instance.isGFF = gff;
        VerCheck.Instance.isDXYGFF = dxygff;
        var client = new LuaNetClient(host, "game", lua.GetTable("net"), protocol);
        client.SetNetConnectListener(lua.GetFunction("onConnect"));
        client.SetNetEventListener(lua.GetFunction("onEvent"));
        client.SetCallBackListener(lua.GetFunction("onCallback"));
        return client;
    }

    private void WaitFor(string global)
    {
        // Stops after 500 rounds of a 10 ms sleep plus one frame, about five seconds, or as soon
        // as the global is no longer nil.
        for (int i = 0; i < 500 && lua[global] == null; i++)
        {
            Thread.Sleep(10);
            Engine.RunFrame(0.01f);
        }
    }

    private void Talk(LuaNetClient client)
    {
        client.Connect();
        WaitFor("connectCode");
        Assert.Equal(0.0, lua["connectCode"]);
        client.Send("login", "hello", lua.GetFunction("reply"));
        WaitFor("replied");
        // The leading true shows that the table given to the client comes back as obj, equal to
        // the global net.
        Assert.Equal("true login 0 hello", lua["replied"]);
    }

    [Fact]
    public void LuaTalksToTheGameServerOverTcp()
    {
        LuaNetClient client = Client("127.0.0.1:" + tcpPort, 0);
        Talk(client);
        WaitFor("event");
        Assert.Equal("login:hello", lua["event"]);
        Assert.True(client.IsConnected);
        Assert.InRange(client.AveragePingTime, 0, 5000);
        client.Session = "s1";
        Assert.Equal("s1", client.Session);

        client.Send("later", "x", lua.GetFunction("reply"));
        // After ClearResponse and Destroy the answer to later never reaches Lua, so answers stays
        // at the login's 1.
        client.ClearResponse();
        client.Destroy();
        Assert.False(client.IsConnected);
        Host.Frames(20, 0.01f);
        Assert.Equal(1.0, lua["answers"]);
    }

    [Fact]
    public void HttpFormAnswersWithoutPushedEvents()
    {
        LuaNetClient client = Client($"http://127.0.0.1:{httpPort}/", 1);
        Talk(client);
        Host.Frames(10, 0.01f);
        Assert.Null(lua["event"]);
        client.Destroy();
    }

    [Fact]
    public void RelayModesGoToTheLocalRelayOrTheAppVestAddress()
    {
        // The .invalid host cannot resolve, so a successful Talk shows that in this mode the
        // client does not connect to the given host.
        Talk(Client("gameserver.invalid:" + tcpPort, 0, dxygff: true));

        // Clearing both globals makes the next Talk wait for a new connect and a new reply.
        lua["connectCode"] = null;
        lua["replied"] = null;
        com.cf.msc.sdk.AppVest.relayPort = httpPort;
        // With GFF set, the HTTP client reaches the server through the AppVest relay port, here
        // the test server's HTTP port.
        Talk(Client("http://gameserver.invalid:1/", 1, gff: true));
        com.cf.msc.sdk.AppVest.relayPort = 0;

        LuaNetClient none = Client("", 0, dxygff: true);
        none.ClearResponse();
        Assert.Throws<NullReferenceException>(() => none.Connect());
        none.Destroy();
        VerCheck.Instance.isDXYGFF = false;
    }

    [Fact]
    public void RefusedConnectionReportsTheFailure()
    {
        // FreePort releases its port, so nothing listens there: the TCP connect reports code 1 and
        // the HTTP send below answers with code -1.
        Client("127.0.0.1:" + UtilsTests.FreePort(), 0).Connect();
        WaitFor("connectCode");
        Assert.Equal(1.0, lua["connectCode"]);

        Client($"http://127.0.0.1:{UtilsTests.FreePort()}/", 1).Send("login", "hello", lua.GetFunction("reply"));
        WaitFor("replied");
        Assert.StartsWith("true login -1 ", (string)lua["replied"]);
    }

    [Fact]
    public void SendWithoutCallbackIsNotHandedToLua()
    {
        LuaNetClient client = Client("127.0.0.1:" + tcpPort, 0);
        client.Connect();
        client.Send("ping", "quiet", null);
        WaitFor("event");
        Host.Frames(10, 0.01f);
        Assert.Equal("ping:quiet", lua["event"]);
        Assert.Equal(0.0, lua["answers"]);
        client.Destroy();
    }
}
