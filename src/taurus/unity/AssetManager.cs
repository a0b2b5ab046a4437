/*
 * Data holders for assets: AssetPack groups AssetConfig entries with a count, and AssetEntity
 * pairs a path and pack path with a loaded Unity object and a group name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using LuaInterface;

namespace taurus.unity
{
    public class AssetPack
    {
        public List<AssetConfig> AssetList { get; set; }

        public int AlreadyNum { get; set; }
    }

    public class AssetConfig
    {
        public string Name { get; set; }

        public string Path { get; set; }

        public string PackPath { get; set; }
    }

    public class AssetEntity
    {
        public string Path { get; set; }

        public string PackPath { get; set; }

        public UnityEngine.Object Obj { get; set; }

        public string GroupName { get; set; }
    }
}
