using LuaInterface;
using UnityEngine;

/// <summary>
/// The host's part for the tests: a Lua state with the binder, and frames of the player loop.
/// </summary>
static class Host
{
    public static LuaState Lua(string chunk)
    {
        var lua = new LuaState();
        LuaBinder.Bind(lua);
        lua.DoString(chunk);
        return lua;
    }

    public static void Frames(int count, float deltaTime = 0.1f)
    {
        for (int i = 0; i < count; i++)
            Engine.RunFrame(deltaTime);
    }
}
