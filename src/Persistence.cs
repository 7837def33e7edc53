/*
 * Wraps PlayerPrefs so reads come back through typed getters with defaults, while writes go
 * through a save context from BeginSave. Writes reach PlayerPrefs at once, but the disk save runs
 * only when the context is flushed or disposed, and only if something changed, so callers wrap a
 * batch of writes in a using block.
 */
using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// A system to save and restore data in such a way that callers don't need to worry about where or how.
/// </summary>
public static class Persistence {
    public static int GetInt(string key, int def) {
        return PlayerPrefs.GetInt(key, def);
    }

    public static float GetFloat(string key, float def) {
        return PlayerPrefs.GetFloat(key, def);
    }

    public static string GetString(string key, string def) {
        return PlayerPrefs.GetString(key, def);
    }

    public const string AnRFCDateFormat = "yyyy-MM-dd'T'HH:mm:ss.fffK";

    public static DateTime? GetDate(string key, DateTimeKind kind) {
        var dateStr = GetString(key, string.Empty);

        DateTime parsed;
        // Only this exact format is accepted; a missing key reads as an empty string, which fails
        // the parse and gives null.
        if (DateTime.TryParseExact(dateStr, AnRFCDateFormat, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out parsed)) {
            // An Unspecified value is treated as UTC by ToLocalTime and as local by
            // ToUniversalTime; asking for Unspecified returns the parsed value unchanged.
            if (kind == DateTimeKind.Local && parsed.Kind != DateTimeKind.Local) {
                parsed = parsed.ToLocalTime();
            }
            if (kind == DateTimeKind.Utc && parsed.Kind != DateTimeKind.Utc) {
                parsed = parsed.ToUniversalTime();
            }

            return parsed;
        }

        return null;
    }

    public static EnumTy GetEnum<EnumTy>(string key, EnumTy def) {
        var str = GetString(key, string.Empty);

        try {
            // A missing key gives an empty string, which Enum.Parse rejects, so the default comes
            // back; a stored member name or its number both parse.
            return (EnumTy)Enum.Parse(typeof(EnumTy), str);
        }
        catch {
            return def;
        }
    }

    public static bool GetBool(string key, bool def) {
        // Stored as an int, where any positive value reads true: 1 and 5 are true, 0 and -1 are
        // false.
        return GetInt(key, def ? 1 : 0) > 0;
    }



    /// <summary>
    ///   Start a save operation.
    /// 
    /// Save operations are a mechanism which allow expensive persistance operations to be batched.
    ///</summary>
    public static ISave BeginSave() {
        // Each call makes a fresh context with its own change count.
        return new ModifyContext();
    }


    public interface ISave : IDisposable {
        void SetInt(string key, int val);
        void SetFloat(string key, float val);
        void SetString(string key, string val);

        void Flush();
    }

    private class ModifyContext : IDisposable, ISave {
        private int changes;

        public ModifyContext() {
            changes = 0;
        }

        void IDisposable.Dispose() {
            Flush();
        }

        public void SetInt(string key, int val) {
            PlayerPrefs.SetInt(key, val);
            changes++;
        }

        public void SetFloat(string key, float val) {
            PlayerPrefs.SetFloat(key, val);
            changes++;
        }

        public void SetString(string key, string val) {
            PlayerPrefs.SetString(key, val);
            changes++;
        }

        public void Flush() {
            // Skips the disk write when nothing has been set since the last flush.
            if (changes <= 0)
                return;

            PlayerPrefs.Save();
            changes = 0;
        }
    }

    ///
    /// <summary>Destroy all persisted game data.</summary>
    ///
    public static void ResetAllData() {
        // Deletes every key and writes at once, outside any save context.
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
    }
}
