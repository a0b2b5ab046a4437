/*
 * Checks, through one bound Lua state, how Lua scripts use the sprite and text helper components:
 * lookups by name, array reads and writes, equality, tostring and argument errors. The assembly
 * attribute turns off parallel test runs, since the tests share the static Engine with its
 * component list and frames.
 */
using LuaInterface;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LuaTablesTests
{
    [Fact]
    public void LuaReadsTheSpriteAndTextTablesThroughTheWraps()
    {
        var go = new GameObject("tables");
        // The components are added while the object is inactive, so their arrays are set before it
        // is activated and the next frame runs them.
        go.SetActive(false);
        var sprites = go.AddComponent<LuaUIHelperSprite>();
        var texts = go.AddComponent<LuaUIHelperText>();
        Engine.SetField(sprites, "sprites", new[] { new Sprite { name = "icon" }, new Sprite { name = "bg" } });
        texts.texts = new[] { new TextAsset("a|b\n|c") { name = "tips" } };
        go.SetActive(true);
        Engine.RunFrame(0.1f);

        var lua = new LuaState();
        LuaBinder.Bind(lua);
        lua["sprites"] = sprites;
        lua["texts"] = texts;
        lua["again"] = sprites;
        lua.DoString(@"
            icon = sprites:GetSprite('icon')
            missing = sprites:GetSprite('nope')
            all = sprites:GetSprites()
            parts = texts:GetText('tips', '|')
            unknown = texts:GetText('nope', '|')
            count = #texts.texts
            texts.texts = { texts.texts[1], texts.texts[1] }
            same = sprites == again
            differ = sprites == texts
            name = tostring(sprites)
            ok, err = pcall(function() return sprites:GetSprite() end)
            okSet, errSet = pcall(function() texts.texts = 5 end)");

        Assert.Equal("icon", ((Sprite)lua["icon"]).name);
        Assert.Null(lua["missing"]);
        Assert.Equal(2, lua.GetTable("all").Length);
        LuaTable parts = lua.GetTable("parts");
        Assert.Equal(new[] { "a", "b", "c" }, new[] { parts.RawGetIndex<string>(1), parts.RawGetIndex<string>(2), parts.RawGetIndex<string>(3) });
        Assert.Null(lua["unknown"]);
        // Lua numbers come back as doubles, so the table length 1 is compared as 1.0.
        Assert.Equal(1.0, lua["count"]);
        // The Lua table assigned to texts.texts arrives as a C# array of two entries.
        Assert.Equal(2, texts.texts.Length);
        Assert.Equal(true, lua["same"]);
        Assert.Equal(false, lua["differ"]);
        Assert.Equal("tables (LuaUIHelperSprite)", lua["name"]);
        Assert.Equal(false, lua["ok"]);
        Assert.Contains("arguments", (string)lua["err"]);
        Assert.Equal(false, lua["okSet"]);
    }
}
