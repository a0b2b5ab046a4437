using System.Collections;
using LuaInterface;
using UnityEngine;

namespace Game
{
    /// <summary>
    /// The device's location for Lua. The wait for a fix runs as a coroutine on a hidden object,
    /// so the frame goes on.
    /// </summary>
    public class GPSAddress : MonoBehaviour
    {
        private const float maxWait = 20f;

        private static GPSAddress runner;

        public static bool IsGPSEnable()
        {
            return Input.location.isEnabledByUser;
        }

        /// <summary>
        /// Calls back once with latitude and longitude, or with no values when location is off,
        /// fails or gives no fix in time.
        /// </summary>
        public static void LocalAddress(LuaFunction callback)
        {
            if (runner == null)
            {
                runner = new GameObject("GPSAddress").AddComponent<GPSAddress>();
            }
            runner.StartCoroutine(runner.Locate(callback));
        }

        private IEnumerator Locate(LuaFunction callback)
        {
            if (Input.location.isEnabledByUser)
            {
                Input.location.Start();
                float waited = 0;
                while (Input.location.status == LocationServiceStatus.Initializing && waited < maxWait)
                {
                    yield return null;
                    waited += Time.deltaTime;
                }
            }

            if (Input.location.status == LocationServiceStatus.Running)
            {
                LocationInfo data = Input.location.lastData;
                callback.Call(data.latitude, data.longitude);
            }
            else
            {
                callback.Call();
            }
            Input.location.Stop();
            callback.Dispose();
        }
    }
}
