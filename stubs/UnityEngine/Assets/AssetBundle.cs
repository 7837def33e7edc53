// Stand-in for UnityEngine.AssetBundle and Resources: bundles are the asset tables the host registers by name; nothing is read from disk or unloaded.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        static readonly Dictionary<string, AssetBundle> s_Bundles = new Dictionary<string, AssetBundle>();

        Dictionary<string, Object[]> m_Assets;

        // An entry's first object is the asset itself; the rest are its sub-assets.
        internal static void Register(string name, Dictionary<string, Object[]> assets)
        {
            var bundle = new AssetBundle();
            bundle.name = name;
            bundle.m_Assets = new Dictionary<string, Object[]>(assets, StringComparer.OrdinalIgnoreCase);
            s_Bundles[name] = bundle;
        }

        public static AssetBundle LoadFromFile(string path)
        {
            AssetBundle bundle;
            s_Bundles.TryGetValue(Path.GetFileName(path), out bundle);
            return bundle;
        }

        public Object LoadAsset(string name)
        {
            Object[] objects;
            return m_Assets.TryGetValue(name, out objects) && objects.Length > 0 ? objects[0] : null;
        }

        public Object[] LoadAssetWithSubAssets(string name)
        {
            Object[] objects;
            return m_Assets.TryGetValue(name, out objects) ? (Object[])objects.Clone() : new Object[0];
        }
    }

    public static class Resources
    {
        public static void UnloadAsset(Object assetToUnload)
        {
        }
    }
}
