using LuaInterface;

/// <summary>
/// Registers the wrapped classes with a Lua state.
/// </summary>
public static class LuaBinder
{
    public static void Bind(LuaState L)
    {
        LuaUIHelperSpriteWrap.Register(L);
        LuaUIHelperTextWrap.Register(L);
    }
}
