/*
 * Indexes the serialized sprites by name in Awake so Lua can fetch one by name. A duplicate name
 * keeps the first sprite, and an unknown name returns null.
 */
using System.Collections.Generic;
using UnityEngine;
public class LuaUIHelperSprite : MonoBehaviour
{
    [SerializeField]
    private Sprite[] sprites;

    Dictionary<string, Sprite> dicSprite = new Dictionary<string, Sprite>();

    private void Awake()
    {
        for (int i = 0; i < sprites.Length; i++)
        {
            if (!dicSprite.ContainsKey(sprites[i].name))
                dicSprite.Add(sprites[i].name, sprites[i]);
        }
    }

    public Sprite GetSprite(string strName)
    {
        if (!dicSprite.ContainsKey(strName))
            return null;
        return dicSprite[strName];
    }

    public Sprite[] GetSprites() 
    {
        return sprites;
    }
}
