// Stand-in for UnityEngine.SystemInfo, Handheld, QualitySettings and SortingLayer: fixed device values, no video (a movie's name is printed), the project's sorting layers.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class SystemInfo
    {
        // Stable for one data folder: derived from Application.persistentDataPath.
        public static string deviceUniqueIdentifier
        {
            get
            {
                byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(Application.persistentDataPath ?? ""));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }
    }

    public static class Handheld
    {
        // Plays nothing; prints the movie's name, as OpenURL prints its address.
        public static bool PlayFullScreenMovie(string path)
        {
            Console.WriteLine("PlayFullScreenMovie " + path);
            return true;
        }
    }

    public static class QualitySettings
    {
        const int LevelCount = 6;
        static int level = 2;

        public static int GetQualityLevel()
        {
            return level;
        }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
        {
            level = Math.Max(0, Math.Min(index, LevelCount - 1));
        }
    }

    public struct SortingLayer
    {
        // The project's layers in drawing order; an id is the position + 1, except Default's, which is 0.
        static readonly string[] names = { "Default", "Body", "UI0", "UIDolls0", "UI1", "UIDolls1", "UI", "Tutorial" };

        // 0 (Default) for a name that is not a layer.
        public static int NameToID(string name)
        {
            int index = Array.IndexOf(names, name);
            return index < 0 || names[index] == "Default" ? 0 : index + 1;
        }

        // The layer's place in the drawing order, relative to Default (0).
        public static int GetLayerValueFromID(int id)
        {
            int index = id == 0 ? Array.IndexOf(names, "Default") : id - 1;
            if (index < 0 || index >= names.Length)
            {
                return 0;
            }
            return index - Array.IndexOf(names, "Default");
        }
    }
}
