// Stand-in for tolua's LuaInterface: hands Lua to MoonSharp. A LuaState runs chunks and holds
// globals; BeginClass/RegFunction/RegVar/EndClass build a class that Lua reaches on a pushed object
// (obj:Method(), obj.field, tostring(obj), obj == other). A registered LuaCSFunction reads its
// arguments and pushes its results through ToLua and LuaDLL; the IntPtr names the state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.Platforms;

namespace LuaInterface
{
    public delegate int LuaCSFunction(IntPtr L);

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type)
        {
        }
    }

    public class LuaException : Exception
    {
        public LuaException(string message) : base(message)
        {
        }
    }

    public class LuaState : IUserDataDescriptor
    {
        private static readonly List<LuaState> states = new List<LuaState>();

        internal readonly Script script = new Script(CoreModules.Preset_Complete);
        internal readonly Stack<Frame> frames = new Stack<Frame>();
        private readonly Dictionary<Type, LuaClass> classes = new Dictionary<Type, LuaClass>();
        private readonly IntPtr L;
        private LuaClass building;

        static LuaState()
        {
            // MoonSharp would take the UnityEngine stand-in for the real engine and look for Unity's
            // loader and log; it runs on plain .NET here.
            typeof(PlatformAutoDetector).GetMethod("AutoDetectPlatformFlags", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            typeof(PlatformAutoDetector).GetProperty("IsRunningOnUnity").SetValue(null, false);
        }

        public LuaState()
        {
            lock (states)
            {
                states.Add(this);
                // The IntPtr is only this state's 1-based position in the list, read back by Get;
                // in this stub it points at nothing, unlike tolua, where it is a native lua_State
                // pointer.
                L = (IntPtr)states.Count;
            }
        }

        internal static LuaState Get(IntPtr L)
        {
            lock (states)
                return states[(int)L - 1];
        }

        public void DoString(string chunk, string chunkName = "chunk")
        {
            try
            {
                script.DoString(chunk, null, chunkName);
            }
            catch (InterpreterException e)
            {
                throw new LuaException(e.DecoratedMessage ?? e.Message);
            }
        }

        public object this[string name]
        {
            // A dotted name such as a.b is looked up as one global key in this stub, whereas
            // tolua's indexer walks nested tables.
            get { return ToObject(script.Globals.Get(name)); }
            set { script.Globals.Set(name, ToValue(value)); }
        }

        public LuaFunction GetFunction(string name)
        {
            return this[name] as LuaFunction;
        }

        public LuaTable GetTable(string name)
        {
            return this[name] as LuaTable;
        }

        public void BeginClass(Type t, Type baseType, string name = null)
        {
            classes.TryGetValue(baseType ?? typeof(object), out LuaClass baseClass);
            building = new LuaClass { baseClass = baseClass };
            classes[t] = building;
        }

        public void RegFunction(string name, LuaCSFunction func)
        {
            building.functions[name] = func;
        }

        public void RegVar(string name, LuaCSFunction get, LuaCSFunction set)
        {
            building.getters[name] = get;
            building.setters[name] = set;
        }

        public void EndClass()
        {
            building = null;
        }

        internal DynValue ToValue(object o)
        {
            switch (o)
            {
                case null:
                    return DynValue.Nil;
                case DynValue v:
                    return v;
                case LuaFunction f:
                    return f.value;
                case LuaTable t:
                    return t.value;
                case string s:
                    return DynValue.NewString(s);
                case bool b:
                    return DynValue.NewBoolean(b);
                case Array array:
                    return DynValue.NewTable(script, array.Cast<object>().Select(ToValue).ToArray());
                case IConvertible c when !(o is Enum):
                    return DynValue.NewNumber(c.ToDouble(null));
                default:
                    return UserData.Create(o, this);
            }
        }

        internal object ToObject(DynValue v)
        {
            switch (v.Type)
            {
                case DataType.Boolean:
                    return v.Boolean;
                case DataType.Number:
                    return v.Number;
                case DataType.String:
                    return v.String;
                case DataType.Function:
                case DataType.ClrFunction:
                    return new LuaFunction(this, v);
                case DataType.Table:
                    return new LuaTable(this, v);
                case DataType.UserData:
                    return v.UserData.Object;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Calls a registered function with Lua's arguments as its stack; its return value says
        /// how many of the pushed values go back to Lua.
        /// </summary>
        private DynValue Invoke(LuaCSFunction func, IList<DynValue> args)
        {
            var frame = new Frame { args = args };
            frames.Push(frame);
            try
            {
                int count = func(L);
                return DynValue.NewTuple(frame.results.Skip(frame.results.Count - count).ToArray());
            }
            finally
            {
                frames.Pop();
            }
        }

        private LuaCSFunction Find(object obj, Func<LuaClass, Dictionary<string, LuaCSFunction>> table, string key)
        {
            for (Type t = obj.GetType(); t != null; t = t.BaseType)
            {
                for (classes.TryGetValue(t, out LuaClass c); c != null; c = c.baseClass)
                {
                    if (key != null && table(c).TryGetValue(key, out LuaCSFunction f))
                        return f;
                }
            }
            return null;
        }

        private DynValue Callback(LuaCSFunction func)
        {
            return func == null ? null : DynValue.NewCallback((ctx, args) => Invoke(func, args.GetArray()));
        }

        string IUserDataDescriptor.Name
        {
            get { return "tolua object"; }
        }

        Type IUserDataDescriptor.Type
        {
            get { return typeof(object); }
        }

        DynValue IUserDataDescriptor.Index(Script script, object obj, DynValue index, bool isDirectIndexing)
        {
            LuaCSFunction getter = Find(obj, c => c.getters, index.String);
            if (getter != null)
                return Invoke(getter, new[] { ToValue(obj) });
            return Callback(Find(obj, c => c.functions, index.String));
        }

        bool IUserDataDescriptor.SetIndex(Script script, object obj, DynValue index, DynValue value, bool isDirectIndexing)
        {
            LuaCSFunction setter = Find(obj, c => c.setters, index.String);
            if (setter == null)
                return false;
            Invoke(setter, new[] { ToValue(obj), value });
            return true;
        }

        string IUserDataDescriptor.AsString(object obj)
        {
            return obj.ToString();
        }

        DynValue IUserDataDescriptor.MetaIndex(Script script, object obj, string metaname)
        {
            return Callback(Find(obj, c => c.functions, metaname));
        }

        bool IUserDataDescriptor.IsTypeCompatible(Type type, object obj)
        {
            return type.IsInstanceOfType(obj);
        }

        private class LuaClass
        {
            public LuaClass baseClass;
            public readonly Dictionary<string, LuaCSFunction> functions = new Dictionary<string, LuaCSFunction>();
            public readonly Dictionary<string, LuaCSFunction> getters = new Dictionary<string, LuaCSFunction>();
            public readonly Dictionary<string, LuaCSFunction> setters = new Dictionary<string, LuaCSFunction>();
        }

        internal class Frame
        {
            public IList<DynValue> args;
            public readonly List<DynValue> results = new List<DynValue>();
        }
    }
}
