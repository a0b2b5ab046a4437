/*
 * Bridges to a Java class on Android through Unity's AndroidJavaObject. Each method builds an
 * object for the class named by packageName and calls one of its static methods, passing strings
 * and ints through and turning the Java results into C# values or status codes of 0 and -1.
 */
using System.Text;
using UnityEngine;

public class AppVest
{
    private const string packageName = "com.cf.msc.sdk.AppVest";

    public static int init(string accesskey, string uuid)
    {
        AndroidJavaObject clas = new AndroidJavaObject(packageName);
        return clas.CallStatic<int>("init", accesskey, uuid);
    }

    public static int getServerIPAndPort(ref securityConnection conn, string host, int port)
    {
        AndroidJavaObject clas = new AndroidJavaObject(packageName);
        AndroidJavaObject result = clas.CallStatic<AndroidJavaObject>("getServerIPAndPort", host, port);

        //获取到动态端口
        AndroidJavaObject dynameicPort = result.Call<AndroidJavaObject>("getServerPort");
        // The Java side returns a boxed Integer, so intValue unboxes it; conn.port and conn.ip are
        // written before the check below, even when it then fails.
        conn.port = dynameicPort.Call<int>("intValue");

        conn.ip = result.Call<string>("getServerIp");
        // Success needs both a non-empty IP and a port other than -1.
        if (conn.ip != "" && conn.port != -1)
        {
            return 0;
        }
        else
        {
            return -1;
        }
    }

    public static int getClientIP(StringBuilder buffer, int buf_size)
    {
        AndroidJavaObject clas = new AndroidJavaObject(packageName);
        string result = clas.CallStatic<string>("getClientIP");

        buffer.Append(result);
        return 0;
    }
}
