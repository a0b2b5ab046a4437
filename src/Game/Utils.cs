/*
 * Static helpers for game code and Lua: prefab instancing, Unix-time formatting, per-key text
 * files in a UserData folder under persistent storage, bilinear JPEG downscaling, GPS
 * pass-throughs, and an HTTP download that writes to disk and then calls back into Lua. The three
 * local-file helpers share _fileDir, which only SaveLocalFile creates; ClearLocalFile deletes the
 * file whose key is the uid's decimal string.
 */
using System;
using UnityEngine;
using System.IO;
using BestHTTP;
using UnityEngine.UI;
using UnityEngine.Events;
using LuaInterface;

namespace Game
{
    public static class Utils
    {
        public static GameObject CopyPrefab(GameObject prefab)
        {
            GameObject go = GameObject.Instantiate(prefab);
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = new Vector3(100f, 100f, 100f);
            return go;
        }

        public static string GetTime(long time)
        {
            // Reads time as seconds since the Unix epoch, shifts it to the device's local zone and
            // formats it with a 24-hour clock, so 0 gives 1970-01-01 00:00:00 before the zone
            // shift.
            DateTime dateTime = new DateTime(1970, 1, 1);
            dateTime = dateTime.AddSeconds(time);
            dateTime = TimeZone.CurrentTimeZone.ToLocalTime(dateTime);
            return dateTime.ToString("yyyy-MM-dd HH:mm:ss");
        }

        private static readonly string _fileDir = Application.persistentDataPath + "/UserData/";

        public static void SaveLocalFile(string key, string data)
        {
            if (!Directory.Exists(_fileDir))
            {
                Directory.CreateDirectory(_fileDir);
            }
            // WriteAllText replaces any existing file saved under the same key.
            File.WriteAllText(_fileDir + key, data);
        }

        public static string LoadLocalFile(string key)
        {
            string path = _fileDir + key;
            if (!File.Exists(path))
            {
                // A missing file yields null rather than an empty string.
                return null;
            }
            return File.ReadAllText(path);
        }

        public static void ClearLocalFile(long uid)
        {
            string path = _fileDir + uid.ToString();
            if(File.Exists(path))
            {
                File.Delete(path);
            }
        }

        public static Texture2D SaveScaledPicture(string path, Texture2D texture, int heigth, int width)
        {
            // The height parameter comes before width. Each target pixel samples the source at
            // normalised coordinates, so for a 200-wide target, column 100 reads u = 0.5, the
            // middle of the source.
            Texture2D newTexture = new Texture2D(width, heigth, texture.format, false);
            //双线性插值
            for (int i = 0; i < newTexture.height; i++)
            {
                for (int j = 0; j < newTexture.width; j++)
                {
                    Color newColor = texture.GetPixelBilinear((float)j / newTexture.width, (float)i / newTexture.height);
                    newTexture.SetPixel(j, i, newColor);
                }
            }

            // Apply commits the set pixels before encoding; the JPEG is written at quality 60 and
            // the scaled texture is also returned.
            newTexture.Apply();

            byte[] bytes = newTexture.EncodeToJPG(60);
            File.WriteAllBytes(path, bytes);

            return newTexture;
        }

        public static void LocalAddress(LuaFunction callback)
        {
            GPSAddress.LocalAddress(callback);
        }

        public static bool IsGPSEnable()
        {
            return GPSAddress.IsGPSEnable();
        }

        public static void DownloadFile(string url, string path, LuaFunction callback)
        {
            HTTPManager.SendRequest(url, (HTTPRequest request, HTTPResponse response) =>
            {
                // The Lua callback is called and disposed only when the request finished with a
                // success status; in any other case nothing is written and the callback is neither
                // called nor disposed.
                if (request.State == HTTPRequestStates.Finished)
                {
                    if (request.Response.IsSuccess)
                    {
                        byte[] data = request.Response.Data;

                        File.WriteAllBytes(path, data);
                        callback.Call();
                        callback.Dispose();
                    }
                }
            });
        }
    }
}
