/*
 * Exposes LuaUIHelperSprite to Lua scripts through the ToLua binding. Register declares the class
 * as deriving from MonoBehaviour and binds each static callback under its Lua name, so it must run
 * on a LuaState before scripts use the type. Each callback reads its arguments from the Lua stack,
 * calls into the component, pushes one result and returns 1, the number of values left for Lua.
 * Any C# exception is caught and passed to toluaL_exception, so the error is raised in Lua.
 */
using System;

public class LuaUIHelperSpriteWrap
{
    public static void Register(LuaInterface.LuaState L)
    {
        L.BeginClass(typeof(LuaUIHelperSprite), typeof(UnityEngine.MonoBehaviour), null);
        L.RegFunction("GetSprite", new LuaInterface.LuaCSFunction(GetSprite));
        L.RegFunction("GetSprites", new LuaInterface.LuaCSFunction(GetSprites));
        L.RegFunction("__eq", new LuaInterface.LuaCSFunction(op_Equality));
        L.RegFunction("__tostring", new LuaInterface.LuaCSFunction(LuaInterface.ToLua.op_ToString));
        L.EndClass();
    }
    [LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
    static int GetSprite(IntPtr L)
    {
        try
        {
            // Exactly two stack values are expected: the component as self, from a colon call,
            // then the sprite name, which CheckString requires to be a string.
            LuaInterface.ToLua.CheckArgsCount(L, 2);
            LuaUIHelperSprite obj = (LuaUIHelperSprite)LuaInterface.ToLua.CheckObject<LuaUIHelperSprite>(L, 1);
            string arg0 = LuaInterface.ToLua.CheckString(L, 2);
            UnityEngine.Sprite o = obj.GetSprite(arg0);
            LuaInterface.ToLua.PushSealed(L, o);
            return 1;
        }
        catch (Exception e)
        {
            return LuaInterface.LuaDLL.toluaL_exception(L, e);
        }
    }
    [LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
    static int GetSprites(IntPtr L)
    {
        try
        {
            // Only self is taken, and the returned Sprite array is pushed as a single Lua value.
            LuaInterface.ToLua.CheckArgsCount(L, 1);
            LuaUIHelperSprite obj = (LuaUIHelperSprite)LuaInterface.ToLua.CheckObject<LuaUIHelperSprite>(L, 1);
            UnityEngine.Sprite[] o = obj.GetSprites();
            LuaInterface.ToLua.Push(L, o);
            return 1;
        }
        catch (Exception e)
        {
            return LuaInterface.LuaDLL.toluaL_exception(L, e);
        }
    }
    [LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
    static int op_Equality(IntPtr L)
    {
        try
        {
            LuaInterface.ToLua.CheckArgsCount(L, 2);
            UnityEngine.Object arg0 = (UnityEngine.Object)LuaInterface.ToLua.ToObject(L, 1);
            UnityEngine.Object arg1 = (UnityEngine.Object)LuaInterface.ToLua.ToObject(L, 2);
            // The comparison uses UnityEngine.Object's overloaded ==, so a destroyed object
            // compares equal to nil. A value that is not a UnityEngine.Object fails at the cast
            // above and is reported through the catch.
            bool o = arg0 == arg1;
            LuaInterface.LuaDLL.lua_pushboolean(L, o);
            return 1;
        }
        catch (Exception e)
        {
            return LuaInterface.LuaDLL.toluaL_exception(L, e);
        }
    }
}
