/*
 * Reads a Lua chunk and builds a canvas of UI nodes carrying the game's helper, table,
 * button-scale and page-slider components, then binds and runs the chunk in one LuaState whose
 * globals hand Lua the tables and title transforms. After that it drives everything by stepping
 * Engine.RunFrame at a fixed step: it shows messages, clicks the button, drags the slider and
 * prints where the pages end up, runs the Utils calls, and finally opens a LuaNetClient to the
 * game server. Lua callbacks are fetched by name from the same state, and the last loop keeps
 * stepping frames until the chunk sets the global finished or 500 rounds pass.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Game;
using LuaInterface;
using taurus.unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The host's part: builds one scene with the game's components as Unity would load it, starts
/// Lua as tolua does, and runs frames until the scene's work is done.
/// Usage: Example [LUA_FILE] [GAME_SERVER_HOST]
/// </summary>
public static class Program
{
    /// <summary>
    /// Seconds of game time per simulated frame, 50 frames a second, so each 30-frame wait below
    /// covers 0.6 s.
    /// </summary>
    private const float frameTime = 0.02f;

    public static void Main(string[] args)
    {
        // With no argument the chunk is main.lua beside the executable; a missing file throws
        // here, before any scene is built.
        string chunk = File.ReadAllText(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "main.lua"));
        string server = args.Length > 1 ? args[1] : "127.0.0.1:7000";

        var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(EventSystem));
        LuaUIHelper helper = canvas.AddComponent<LuaUIHelper>();
        GameObject prefab = Node("Message", canvas, typeof(Image));
        ((RectTransform)prefab.transform).sizeDelta = new Vector2(600, 60);
        Node("Text", prefab, typeof(Text));
        // The message template stays inactive; it is handed to the helper by SetMsgPrefab further
        // on.
        prefab.SetActive(false);

        GameObject tables = Node("Tables", canvas);
        // As in Unity, components added to an inactive object are not awakened until it is
        // activated, so the sprite and text tables are filled in before SetActive(true) turns them
        // on.
        tables.SetActive(false);
        var sprites = tables.AddComponent<LuaUIHelperSprite>();
        Engine.SetField(sprites, "sprites", new[] { new Sprite { name = "icon" }, new Sprite { name = "coin" } });
        var texts = tables.AddComponent<LuaUIHelperText>();
        texts.texts = new[] { new TextAsset("Welcome|Tap to start|\nGood luck") { name = "tips" } };
        tables.SetActive(true);

        GameObject buttonObject = Node("Button", canvas, typeof(Button));
        var button = buttonObject.GetComponent<Button>();
        var scale = buttonObject.AddComponent<LuaUIBtnScale>();

        GameObject sliderObject = Node("Slider", canvas, typeof(Image));
        ((RectTransform)sliderObject.transform).sizeDelta = new Vector2(1080, 1920);
        // Kept inactive, like the tables, until its pages and title spacing are set; it is
        // switched on just before the first frame.
        sliderObject.SetActive(false);
        var slider = sliderObject.AddComponent<PageSliderManager>();
        var pages = new Transform[3];
        var marks = new Animator[3];
        // The state is made before the loop because each title transform becomes a Lua global,
        // title0 to title2.
        var lua = new LuaState();
        LuaBinder.Bind(lua);
        for (int i = 0; i < pages.Length; i++)
        {
            pages[i] = Node("Page" + i, sliderObject).transform;
            GameObject title = Node("Title" + i, canvas);
            marks[i] = Node("Mark", title, typeof(Animator)).GetComponent<Animator>();
            lua["title" + i] = title.transform;
        }
        Engine.SetField(slider, "pages", pages);
        lua["sprites"] = sprites;
        lua["texts"] = texts;
        // The chunk must leave the globals read below: the titles and net tables and the functions
        // start, onMsgEnd, onDelay, onClick, onScaled, onDownloaded, onLocation, onConnect,
        // onEvent, onCallback and onLogin; a missing one comes back as null from GetTable or
        // GetFunction.
        lua.DoString(chunk, "main.lua");
        slider.SetTitleSpacing(lua.GetTable("titles"));
        sliderObject.SetActive(true);
        Engine.RunFrame(frameTime);

        lua.GetFunction("start").Call();

        helper.SetMsgPrefab(prefab, lua.GetFunction("onMsgEnd"));
        helper.ShowInfo("Welcome back");
        helper.ShowInfo("You have 3 new mails");
        helper.DelayAction(1f, lua.GetFunction("onDelay"));
        helper.AddButtonClickWithGameObject(button, lua.GetFunction("onClick"));
        button.onClick.Invoke();
        scale.PlayScale(1f, 1.2f, 0.3f, lua.GetFunction("onScaled"));
        Console.WriteLine("profiler: ids " + LuaProfiler.GetID("update") + ", " + LuaProfiler.GetID("net"));

        // Ten steps of 40: the pointer goes to x -40, -80 and so on to -400, with one frame before
        // each, so the drag lasts 0.2 s.
        Drag(slider, -400, 10);
        Frames(30);
        Console.WriteLine("page slider: dragged 400 left, page 0 now at x " + pages[0].localPosition.x + ", open title: " + OpenTitle(helper, marks));
        // One step straight to x 60 after a single frame, a 0.02 s drag, which makes it a fast
        // swipe.
        Drag(slider, 60, 1);
        Frames(30);
        Console.WriteLine("page slider: quick swipe right, page 0 now at x " + pages[0].localPosition.x + ", open title: " + OpenTitle(helper, marks));
        slider.JumpToPage(2);
        Frames(20);
        Console.WriteLine("page slider: jumped, page 0 now at x " + pages[0].localPosition.x + ", open title: " + OpenTitle(helper, marks));

        RunUtils(lua, prefab);

        var net = new LuaNetClient(server, "example", lua.GetTable("net"), server.StartsWith("http://") ? 1 : 0);
        net.SetNetConnectListener(lua.GetFunction("onConnect"));
        net.SetNetEventListener(lua.GetFunction("onEvent"));
        net.SetCallBackListener(lua.GetFunction("onCallback"));
        net.Connect();
        net.Send("login", "hello from the example", lua.GetFunction("onLogin"));

        // Each round runs one frame so queued network answers reach Lua, then sleeps 5 ms to give
        // the network threads time; at most 500 rounds. Any non-nil finished stops it, false
        // included, since only nil reads back as null.
        for (int i = 0; i < 500 && lua["finished"] == null; i++)
        {
            Frames(1);
            Thread.Sleep(5);
        }
        Console.WriteLine("net: average ping " + net.AveragePingTime + " ms, connected " + net.IsConnected);
        net.Destroy();
    }

    /// <summary>
    /// Calls the file, time, prefab, picture, download and location helpers of Utils in turn; the
    /// download and location answers reach Lua later, during the frames the caller runs.
    /// </summary>
    private static void RunUtils(LuaState lua, GameObject prefab)
    {
        Utils.SaveLocalFile("1001", "level=3");
        Console.WriteLine("files: saved and loaded \"" + Utils.LoadLocalFile("1001") + "\" under " + Application.persistentDataPath);
        Utils.ClearLocalFile(1001);
        Console.WriteLine("time: 1700000000 is " + Utils.GetTime(1700000000));
        GameObject copy = Utils.CopyPrefab(prefab);
        Console.WriteLine("prefab copy: " + copy.name + " with " + copy.transform.childCount + " child, scale " + copy.transform.localScale.x);

        var picture = new Texture2D(2, 2, TextureFormat.RGB24, false);
        picture.SetPixel(1, 1, new Color(1, 0.5f, 0));
        string path = Path.Combine(Application.persistentDataPath, "picture.jpg");
        Texture2D scaled = Utils.SaveScaledPicture(path, picture, 32, 64);
        Console.WriteLine("picture: " + scaled.width + "x" + scaled.height + " JPG of " + new FileInfo(path).Length + " bytes at " + path);

        // The picture is served on loopback, as a CDN would serve it, and downloaded back.
        var free = new TcpListener(IPAddress.Loopback, 0);
        // Binding port 0 lets the system pick a free loopback port, which is read and released so
        // the HttpListener can take it.
        free.Start();
        string url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
        free.Stop();
        var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        // Only one context is accepted: the first request, whatever its path, gets the saved JPG,
        // and nothing more is served.
        listener.BeginGetContext(result =>
        {
            HttpListenerContext context = listener.EndGetContext(result);
            context.Response.OutputStream.Write(File.ReadAllBytes(path));
            context.Response.Close();
        }, null);
        // The copy goes to a separate .download file so the file being served is not written to at
        // the same time.
        Utils.DownloadFile(url + "picture.jpg", path + ".download", lua.GetFunction("onDownloaded"));

        // Location is switched on and given a position before the lookup, so it can report a
        // position rather than calling back with no values.
        Input.location.isEnabledByUser = true;
        Input.location.devicePosition = new LocationInfo { latitude = 31.2304f, longitude = 121.4737f };
        Console.WriteLine("gps: enabled " + Utils.IsGPSEnable());
        Utils.LocalAddress(lua.GetFunction("onLocation"));
    }

    private static GameObject Node(string name, GameObject parent, params Type[] components)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform);
        foreach (Type t in components)
        {
            go.AddComponent(t);
        }
        return go;
    }

    /// <summary>
    /// Starts the pointer at the origin and, for each step, runs a frame and then moves it a
    /// further distance/frames along x, so it ends exactly at distance when the drag ends.
    /// </summary>
    private static void Drag(PageSliderManager slider, float distance, int frames)
    {
        var data = new PointerEventData(EventSystem.current) { position = Vector2.zero };
        slider.OnBeginDrag(data);
        for (int i = 1; i <= frames; i++)
        {
            Engine.RunFrame(frameTime);
            data.position = new Vector2(distance * i / frames, 0);
            slider.OnDrag(data);
        }
        slider.OnEndDrag(data);
    }

    /// <summary>
    /// Names the first title whose mark animator is in the open state, or none.
    /// </summary>
    private static string OpenTitle(LuaUIHelper helper, Animator[] marks)
    {
        for (int i = 0; i < marks.Length; i++)
        {
            if (helper.GetAnimatorIsName(marks[i], "open"))
            {
                return "Title" + i;
            }
        }
        return "none";
    }

    private static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.RunFrame(frameTime);
        }
    }
}
