// Stand-in for tolua's ToLua and LuaDLL (argument checks, pushes, Lua errors) and its LuaFunction and
// LuaTable references, over MoonSharp. Arrays cross as 1-based Lua tables.
using System;
using System.Collections.Generic;
using System.Linq;
using MoonSharp.Interpreter;

namespace LuaInterface
{
    public static class ToLua
    {
        private static LuaState.Frame Top(IntPtr L)
        {
            return LuaState.Get(L).frames.Peek();
        }

        private static DynValue Arg(IntPtr L, int stackPos)
        {
            IList<DynValue> args = Top(L).args;
            return stackPos <= args.Count ? args[stackPos - 1] : DynValue.Nil;
        }

        public static void CheckArgsCount(IntPtr L, int count)
        {
            int n = Top(L).args.Count;
            if (n != count)
                throw new LuaException($"no overload for method takes '{n}' arguments");
        }

        public static object ToObject(IntPtr L, int stackPos)
        {
            return LuaState.Get(L).ToObject(Arg(L, stackPos));
        }

        public static object CheckObject<T>(IntPtr L, int stackPos)
        {
            object o = ToObject(L, stackPos);
            if (o is T)
                return o;
            throw new LuaException($"bad argument #{stackPos} ({typeof(T).Name} expected, got {Arg(L, stackPos).Type.ToLuaTypeString()})");
        }

        public static string CheckString(IntPtr L, int stackPos)
        {
            DynValue v = Arg(L, stackPos);
            if (v.IsNil())
                return null;
            if (v.Type == DataType.String || v.Type == DataType.Number)
                return v.CastToString();
            throw new LuaException($"bad argument #{stackPos} (string expected, got {v.Type.ToLuaTypeString()})");
        }

        public static T[] CheckObjectArray<T>(IntPtr L, int stackPos)
        {
            DynValue v = Arg(L, stackPos);
            if (v.IsNil())
                return null;
            object[] items = v.Type == DataType.Table ? Enumerable.Range(1, v.Table.Length).Select(i => v.Table.Get(i).ToObject()).ToArray() : null;
            if (items == null || items.Any(e => !(e is T)))
                throw new LuaException($"bad argument #{stackPos} ({typeof(T).Name}[] expected, got {v.Type.ToLuaTypeString()})");
            return items.Cast<T>().ToArray();
        }

        public static void Push(IntPtr L, object o)
        {
            Top(L).results.Add(LuaState.Get(L).ToValue(o));
        }

        public static void PushSealed<T>(IntPtr L, T o)
        {
            Push(L, o);
        }

        public static int op_ToString(IntPtr L)
        {
            object o = ToObject(L, 1);
            Push(L, o == null ? null : o.ToString());
            return 1;
        }
    }

    public static class LuaDLL
    {
        public static void lua_pushboolean(IntPtr L, bool value)
        {
            ToLua.Push(L, value);
        }

        /// <summary>
        /// Raises a Lua error (catchable by pcall); it does not return. With no object and a
        /// message, the message is the error.
        /// </summary>
        public static int toluaL_exception(IntPtr L, Exception e, object o = null, string msg = null)
        {
            throw new ScriptRuntimeException(o == null && msg != null ? msg : e.Message);
        }
    }

    public class LuaFunction : IDisposable
    {
        private readonly LuaState state;
        internal readonly DynValue value;
        private List<object> args;
        private bool disposed;

        internal LuaFunction(LuaState state, DynValue value)
        {
            this.state = state;
            this.value = value;
        }

        public void Call(params object[] args)
        {
            if (disposed)
                throw new LuaException("attempt to call a disposed LuaFunction");
            try
            {
                state.script.Call(value, args.Select(state.ToValue).ToArray());
            }
            catch (InterpreterException e)
            {
                throw new LuaException(e.DecoratedMessage ?? e.Message);
            }
        }

        public void BeginPCall()
        {
            args = new List<object>();
        }

        public void Push(object o)
        {
            args.Add(o);
        }

        public void PCall()
        {
            Call(args.ToArray());
        }

        public void EndPCall()
        {
            args = null;
        }

        public void Dispose()
        {
            disposed = true;
        }
    }

    public class LuaTable : IDisposable
    {
        private readonly LuaState state;
        internal readonly DynValue value;

        internal LuaTable(LuaState state, DynValue value)
        {
            this.state = state;
            this.value = value;
        }

        public int Length
        {
            get { return value.Table.Length; }
        }

        public T RawGetIndex<T>(int index)
        {
            object o = state.ToObject(value.Table.RawGet(DynValue.NewNumber(index)) ?? DynValue.Nil);
            return o is T || o == null ? (T)o : (T)Convert.ChangeType(o, typeof(T));
        }

        public void Dispose()
        {
        }
    }
}
