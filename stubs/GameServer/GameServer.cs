// Stand-in for the game's server: speaks the taurus client's protocol on loopback. Each request is
// a line of JSON {id, cmd, text, game, session}; it is answered with {id, cmd, code 0, text}, and
// the same command and text are pushed as an event {id 0, cmd, text} to every TCP client.
// Start: dotnet run --project stubs/GameServer -- TCP_PORT HTTP_PORT
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;

public static class GameServer
{
    private static readonly List<StreamWriter> clients = new List<StreamWriter>();

    public static void Main(string[] args)
    {
        Start(int.Parse(args[0]), int.Parse(args[1]));
        Console.WriteLine($"game server stand-in: tcp 127.0.0.1:{args[0]}, http://127.0.0.1:{args[1]}/");
        Thread.Sleep(Timeout.Infinite);
    }

    public static void Start(int tcpPort, int httpPort)
    {
        var tcp = new TcpListener(IPAddress.Loopback, tcpPort);
        tcp.Start();
        var http = new HttpListener();
        http.Prefixes.Add($"http://127.0.0.1:{httpPort}/");
        http.Start();
        Run(() =>
        {
            while (true)
            {
                TcpClient client = tcp.AcceptTcpClient();
                Run(() => Serve(client));
            }
        });
        Run(() =>
        {
            while (true)
            {
                HttpListenerContext context = http.GetContext();
                string request = new StreamReader(context.Request.InputStream).ReadToEnd();
                using (var writer = new StreamWriter(context.Response.OutputStream))
                    writer.Write(Answer(request));
            }
        });
    }

    private static void Run(ThreadStart body)
    {
        new Thread(body) { IsBackground = true }.Start();
    }

    private static void Serve(TcpClient client)
    {
        var reader = new StreamReader(client.GetStream());
        var writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
        lock (clients)
            clients.Add(writer);
        try
        {
            for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
            {
                string answer = Answer(line);
                lock (clients)
                    writer.WriteLine(answer);
            }
        }
        catch (IOException)
        {
        }
        lock (clients)
            clients.Remove(writer);
        client.Close();
    }

    /// <summary>
    /// Answers one request with code 0 and its own text, and pushes it to every TCP client.
    /// </summary>
    private static string Answer(string line)
    {
        JsonNode request = JsonNode.Parse(line);
        string cmd = (string)request["cmd"];
        string text = (string)request["text"];
        string push = new JsonObject { ["id"] = 0, ["cmd"] = cmd, ["text"] = text }.ToJsonString();
        lock (clients)
        {
            foreach (StreamWriter client in clients.ToArray())
            {
                try
                {
                    client.WriteLine(push);
                }
                catch (IOException)
                {
                    clients.Remove(client);
                }
            }
        }
        return new JsonObject { ["id"] = (int)request["id"], ["cmd"] = cmd, ["code"] = 0, ["text"] = text }.ToJsonString();
    }
}
