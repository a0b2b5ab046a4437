/*
 * Hands out sequential integer IDs for sample names through one shared static list. An ID is the
 * index where its name was stored, so Clear makes every earlier ID invalid.
 */
using System.Collections.Generic;
using UnityEngine;

public static class LuaProfiler
{
    public static void Clear()
    {
        list.Clear();
    }

    public static int GetID(string name)
    {
        var id = list.Count;
        list.Add(name);
        return id;
    }

    public static void BeginSample(int id)
    {
        var sampleName = list[id];
    }

    public static void EndSample()
    {
    }

    public static List<string> list = new List<string>();
}
