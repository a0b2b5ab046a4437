/*
 * Binds LuaUIHelperText for Lua through ToLua, registering a GetText method, equality, string
 * conversion and a texts property whose getter and setter run when Lua reads or assigns the field.
 * Register must run on the LuaState before scripts use the class. Callbacks follow the Lua C
 * convention of pushing results and returning how many they pushed, and each exception is handed
 * to toluaL_exception so it surfaces as a Lua error.
 */
using System;

public class LuaUIHelperTextWrap
{
    public static void Register(LuaInterface.LuaState L)
    {
        L.BeginClass(typeof(LuaUIHelperText), typeof(UnityEngine.MonoBehaviour), null);
        L.RegFunction("GetText", new LuaInterface.LuaCSFunction(GetText));
        L.RegFunction("__eq", new LuaInterface.LuaCSFunction(op_Equality));
        L.RegFunction("__tostring", new LuaInterface.LuaCSFunction(LuaInterface.ToLua.op_ToString));
        L.RegVar("texts", new LuaInterface.LuaCSFunction(get_texts), new LuaInterface.LuaCSFunction(set_texts));
        L.EndClass();
    }
    [LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
    static int GetText(IntPtr L)
    {
        try
        {
            // Three values are required: self plus two strings. CheckString raises if either is
            // not a string, and the returned string array is pushed as one Lua value.
            LuaInterface.ToLua.CheckArgsCount(L, 3);
            LuaUIHelperText obj = (LuaUIHelperText)LuaInterface.ToLua.CheckObject<LuaUIHelperText>(L, 1);
            string arg0 = LuaInterface.ToLua.CheckString(L, 2);
            string arg1 = LuaInterface.ToLua.CheckString(L, 3);
            string[] o = obj.GetText(arg0, arg1);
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
            // The comparison uses UnityEngine.Object's overloaded ==, so a destroyed component
            // equals nil; non-Unity values fail at the cast.
            bool o = arg0 == arg1;
            LuaInterface.LuaDLL.lua_pushboolean(L, o);
            return 1;
        }
        catch (Exception e)
        {
            return LuaInterface.LuaDLL.toluaL_exception(L, e);
        }
    }
    [LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
    static int get_texts(IntPtr L)
    {
        // o is declared outside the try so that the catch can pass the possibly null target to
        // toluaL_exception along with the nil-index message.
        object o = null;
        try
        {
            // ToObject does no type check here, so a target of the wrong type fails at the cast
            // and is reported through the catch.
            o = LuaInterface.ToLua.ToObject(L, 1);
            LuaUIHelperText obj = (LuaUIHelperText)o;
            UnityEngine.TextAsset[] ret = obj.texts;
            LuaInterface.ToLua.Push(L, ret);
            return 1;
        }
        catch (Exception e)
        {
            return LuaInterface.LuaDLL.toluaL_exception(L, e, o, "attempt to index texts on a nil value");
        }
    }
    [LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
    static int set_texts(IntPtr L)
    {
        object o = null;
        try
        {
            o = LuaInterface.ToLua.ToObject(L, 1);
            LuaUIHelperText obj = (LuaUIHelperText)o;
            // The value at index 2 must convert to a TextAsset array. The field is then given that
            // whole array, and returning 0 pushes nothing back to Lua.
            UnityEngine.TextAsset[] arg0 = LuaInterface.ToLua.CheckObjectArray<UnityEngine.TextAsset>(L, 2);
            obj.texts = arg0;
            return 0;
        }
        catch (Exception e)
        {
            return LuaInterface.LuaDLL.toluaL_exception(L, e, o, "attempt to index texts on a nil value");
        }
    }
}
