/*
 * Maps each TextAsset's name to its text in Start, keeping the first asset when names repeat.
 * GetText returns null for an unknown key or before Start.
 */
using System.Collections.Generic;
using UnityEngine;

public class LuaUIHelperText : MonoBehaviour
{
    Dictionary<string, string> dicText = new Dictionary<string, string>();

    public TextAsset[] texts;

    void Start()
    {
        for (int i = 0; i < texts.Length; i++)
        {
            if (!dicText.ContainsKey(texts[i].name))
                dicText.Add(texts[i].name, texts[i].text);
        }
    }

    public string[] GetText(string strKey, string s)
    {
        if (dicText.ContainsKey(strKey))
        {
            // Line breaks are removed before splitting: "a,b", a line break, then "c", split on
            // "," gives "a" and "bc".
            return dicText[strKey].Replace("\n", "").Replace("\r", "").Split(s);        
        }
        return null;
    }

}
