/*
 * Tests Utils helpers for local files, time text, prefab copies, scaled JPG pictures, downloads
 * and location, working against the engine stubs and SkiaSharp. An HttpListener on a background
 * thread serves the downloads, and FreePort hands out loopback ports for this test and the network
 * tests.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Game;
using LuaInterface;
using SkiaSharp;
using UnityEngine;
using Xunit;

public class UtilsTests
{
    [Fact]
    public void LocalFilesRoundTripUnderUserData()
    {
        // The second save replaces the first; files live under UserData in persistentDataPath, and
        // a missing name loads as null.
        Utils.SaveLocalFile("42", "old");
        Utils.SaveLocalFile("42", "new");
        Assert.Equal("new", Utils.LoadLocalFile("42"));
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "UserData", "42")));
        Assert.Null(Utils.LoadLocalFile("missing"));
        // ClearLocalFile takes the number and removes the file named by it.
        Utils.ClearLocalFile(42);
        Assert.Null(Utils.LoadLocalFile("42"));
    }

    [Fact]
    public void GetTimeIsLocalTimeOfUnixSeconds()
    {
        // 86400 + 3661 is one day, one hour, one minute and one second after the Unix epoch, shown
        // in local time.
        var expected = DateTimeOffset.FromUnixTimeSeconds(86400 + 3661).ToLocalTime();
        Assert.Equal(expected.ToString("yyyy-MM-dd HH:mm:ss"), Utils.GetTime(86400 + 3661));
    }

    [Fact]
    public void CopyPrefabMakesAnOwnCopyAtScale100()
    {
        var prefab = new GameObject("prefab");
        prefab.transform.localPosition = new Vector3(5, 6, 7);
        new GameObject("child").transform.SetParent(prefab.transform);

        GameObject copy = Utils.CopyPrefab(prefab);

        Assert.NotSame(prefab, copy);
        Assert.Equal("child", copy.transform.GetChild(0).name);
        Assert.NotSame(prefab.transform.GetChild(0), copy.transform.GetChild(0));
        Assert.Same(copy.transform, copy.transform.GetChild(0).parent);
        // The copy is placed at the origin with no rotation and scale 100, while the prefab keeps
        // its position.
        Assert.Equal(0f, copy.transform.localPosition.x);
        Assert.Equal(1f, copy.transform.localRotation.w);
        Assert.Equal(100f, copy.transform.localScale.y);
        Assert.Equal(5f, prefab.transform.localPosition.x);
    }

    [Fact]
    public void SaveScaledPictureWritesAJpgOfTheNewSize()
    {
        var texture = new Texture2D(2, 1, TextureFormat.RGB24, false);
        texture.SetPixel(0, 0, new Color(0, 0, 0));
        texture.SetPixel(1, 0, new Color(1, 1, 1));
        string path = Path.Combine(Path.GetTempPath(), "scaled.jpg");

        // The arguments 3 and 4 give a texture 3 rows high and 4 columns wide, shading from black
        // at the left to white at the right.
        Texture2D scaled = Utils.SaveScaledPicture(path, texture, 3, 4);

        Assert.Equal(4, scaled.width);
        Assert.Equal(3, scaled.height);
        Assert.Equal(0f, scaled.GetPixel(1, 0).r, 3);
        Assert.Equal(0.5f, scaled.GetPixel(2, 1).g, 3);
        Assert.Equal(1f, scaled.GetPixel(3, 2).b, 3);
        using (SKBitmap jpg = SKBitmap.Decode(path))
        {
            Assert.Equal(4, jpg.Width);
            Assert.Equal(3, jpg.Height);
        }
    }

    [Fact]
    public void DownloadFileWritesTheBodyAndCallsBackOnce()
    {
        int port = FreePort();
        var server = new HttpListener();
        server.Prefixes.Add($"http://127.0.0.1:{port}/");
        server.Start();
        new Thread(() =>
        {
            for (int i = 0; i < 2; i++)
            {
                HttpListenerContext context = server.GetContext();
                // Two requests are served: /file answers 200 and any other path 404, each with the
                // same three bytes.
                context.Response.StatusCode = context.Request.Url.AbsolutePath == "/file" ? 200 : 404;
                context.Response.OutputStream.Write(new byte[] { 1, 2, 3 });
                context.Response.Close();
            }
        }) { IsBackground = true }.Start();
        LuaState lua = Host.Lua("calls = 0 function done() calls = calls + 1 end");
        string path = Path.Combine(Path.GetTempPath(), "download.bin"), missing = path + ".404";
        File.Delete(path);

        Utils.DownloadFile($"http://127.0.0.1:{port}/file", path, lua.GetFunction("done"));
        Utils.DownloadFile($"http://127.0.0.1:{port}/none", missing, lua.GetFunction("done"));
        for (int i = 0; i < 200 && !File.Exists(path); i++)
        {
            Thread.Sleep(10);
            Host.Frames(1);
        }
        // The extra wait and frame give any second callback, as from the 404 download, time to
        // arrive before the count is checked.
        Thread.Sleep(100);
        Host.Frames(1);

        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(path));
        // The 404 download leaves no file and makes no callback, so calls is 1.
        Assert.False(File.Exists(missing));
        Assert.Equal(1.0, lua["calls"]);
        server.Stop();
    }

    [Fact]
    public void LocalAddressCallsBackWithThePositionOrNothing()
    {
        LuaState lua = Host.Lua("calls = 0 function at(lat, lon) calls = calls + 1 latitude = lat longitude = lon end");
        Input.location.isEnabledByUser = true;
        Input.location.devicePosition = new LocationInfo { latitude = 31.25f, longitude = 121.5f };
        Assert.True(Utils.IsGPSEnable());
        Utils.LocalAddress(lua.GetFunction("at"));
        Assert.Equal(0.0, lua["calls"]);
        // The callback comes only once frames run, not during the LocalAddress call.
        Host.Frames(3);
        Assert.Equal(1.0, lua["calls"]);
        Assert.Equal(31.25, lua["latitude"]);
        Assert.Equal(121.5, lua["longitude"]);

        Input.location.isEnabledByUser = false;
        Assert.False(Utils.IsGPSEnable());
        Utils.LocalAddress(lua.GetFunction("at"));
        // With location turned off the callback runs at once, and latitude comes back nil.
        Assert.Equal(2.0, lua["calls"]);
        Assert.Null(lua["latitude"]);
    }

    public static int FreePort()
    {
        // Port 0 lets the system pick a free loopback port, which is released again before it is
        // returned.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
