// Stand-in for the rest of UnityEngine that the scripts reach: time, log, screen and storage
// settings of the host, assets, the Animator, the location device and Android's Java bridge.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }

        public static double timeAsDouble { get; internal set; }

        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    /// <summary>
    /// Host settings: the screen's width in canvas points.
    /// </summary>
    public static class Screen
    {
        public static int width { get; set; } = 1080;
    }

    /// <summary>
    /// Host settings: where the player keeps its files; set it before the scripts first read it.
    /// </summary>
    public static class Application
    {
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "persistentDataPath");
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class ScriptableObject : Object
    {
    }

    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }
    }

    public class Sprite : Object
    {
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }

    public class Camera : Behaviour
    {
    }

    public struct AnimatorStateInfo
    {
        private readonly string state;

        internal AnimatorStateInfo(string state, float normalizedTime, float length)
        {
            this.state = state;
            this.normalizedTime = normalizedTime;
            this.length = length;
        }

        public float normalizedTime { get; }

        public float length { get; }

        public bool IsName(string name)
        {
            return name == state;
        }
    }

    /// <summary>
    /// One layer of named states; the state's time advances by speed * deltaTime / clipLength each
    /// frame. clipLength is a host setting.
    /// </summary>
    public class Animator : Behaviour
    {
        private string state = "";
        private float normalizedTime;

        public float speed { get; set; } = 1f;

        public float clipLength { get; set; } = 1f;

        public void Play(string stateName, int layer, float normalizedTime)
        {
            state = stateName;
            this.normalizedTime = normalizedTime;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(state, normalizedTime, clipLength);
        }

        internal override void Frame()
        {
            normalizedTime += speed * Time.deltaTime / clipLength;
        }
    }

    public enum LocationServiceStatus
    {
        Stopped,
        Initializing,
        Running,
        Failed
    }

    public struct LocationInfo
    {
        public float latitude;
        public float longitude;
    }

    /// <summary>
    /// The device's location service. The host sets whether the user allows location and where
    /// the device is; once started, it runs from the next frame on.
    /// </summary>
    public class LocationService
    {
        private int startFrame = -1;

        public bool isEnabledByUser { get; set; }

        public LocationInfo devicePosition { get; set; }

        public LocationServiceStatus status
        {
            get
            {
                if (startFrame < 0)
                    return LocationServiceStatus.Stopped;
                if (!isEnabledByUser)
                    return LocationServiceStatus.Failed;
                return Time.frameCount > startFrame ? LocationServiceStatus.Running : LocationServiceStatus.Initializing;
            }
        }

        public LocationInfo lastData
        {
            get { return status == LocationServiceStatus.Running ? devicePosition : default(LocationInfo); }
        }

        public void Start()
        {
            startFrame = Time.frameCount;
        }

        public void Stop()
        {
            startFrame = -1;
        }
    }

    public static class Input
    {
        public static LocationService location { get; } = new LocationService();
    }

    /// <summary>
    /// Android's Java bridge: the Java class is a stand-in class of the same full name, called by
    /// reflection; a Java object handed back is wrapped again.
    /// </summary>
    public class AndroidJavaObject
    {
        private readonly Type type;
        private readonly object instance;

        public AndroidJavaObject(string className, params object[] args)
        {
            type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).First(t => t != null);
            instance = Activator.CreateInstance(type, args);
        }

        private AndroidJavaObject(object instance)
        {
            type = instance.GetType();
            this.instance = instance;
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return Wrap<T>(type.GetMethod(methodName).Invoke(null, args));
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return Wrap<T>(type.GetMethod(methodName).Invoke(instance, args));
        }

        private static T Wrap<T>(object result)
        {
            if (typeof(T) == typeof(AndroidJavaObject) && result != null)
                return (T)(object)new AndroidJavaObject(result);
            return (T)result;
        }
    }
}
