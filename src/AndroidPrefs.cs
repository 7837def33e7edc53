/*
 * Keeps a string-keyed preference dictionary in memory, saves it to a file under the persistent
 * data path, and syncs it with a Play Games Services cloud snapshot. Init loads the local file,
 * subscribes to the sign-in and snapshot events and, if no sign-in has been recorded yet, tries
 * silent sign-in. A successful sign-in loads the snapshot, which replaces the dictionary unless
 * the last local save is newer than the snapshot. The Get and Set methods touch only the in-memory
 * dictionary, so changes reach disk only through Save and the cloud only through SaveSnapshot.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using Prime31;

public static class AndroidPrefs
{

    private static string filePath
    {
        get
        {
            return Application.persistentDataPath + "/savefile";
        }
    }

    //////

    private static Dictionary<string, object> playerPrefs;
    /// <summary>
    /// UTC time of the last Save, also kept in Unity PlayerPrefs so it survives restarts; it is
    /// compared with the snapshot timestamp to decide whether the cloud data replaces the local
    /// data.
    /// </summary>
    private static DateTime lastSaveDate;

    private static bool configured;

    private static string saveName = "saveGame";
    private static string saveDescription = "defaultSaveGame";

    private const string lastSaveDateKey = "AndroidPrefs/lastSaveDate";
    private const string hasSignedIn = "AndroidPrefs/hasSignedIn";

    private static bool waitingForSnapshotToLoad;

    public static bool WaitingForSnapshotToLoad
    {
        get { return waitingForSnapshotToLoad; }
    }

    public static void Init()
    {
        // Stops later calls from loading again or subscribing the event handlers a second time.
        if (configured)
        {
            return;
        }
        configured = true;

        Load();

        GPGManager.loadSnapshotFailedEvent += OnSnapshotLoadFailure;
        GPGManager.loadSnapshotSucceededEvent += OnSnapshotLoaded;
        GPGManager.saveSnapshotSucceededEvent += OnSnapshotSaveSuccess;
        GPGManager.saveSnapshotFailedEvent += OnSnapshotSaveFailure;
        GPGManager.authenticationSucceededEvent += OnUserSignedIn;
        GPGManager.authenticationFailedEvent += OnUserSignInFailure;
		
        if (PlayerPrefs.GetInt(hasSignedIn, 0) == 0) // only try to autosign the first time the user plays
		{
            LoginToCloudSave();
		}
    }

    /// <summary>
    /// When not signed in, this only starts silent authentication and OnUserSignedIn loads the
    /// snapshot on success; when already signed in, it loads the snapshot directly.
    /// </summary>
    public static void LoginToCloudSave()
    {
        if (!PlayGameServices.isSignedIn())
        {
            PlayGameServices.attemptSilentAuthentication();
        }
        else
        {
            LoadSnapshot();
        }
    }

    /// <summary>
    /// Needs Init to have run, because playerPrefs is only created in Load. Each entry becomes
    /// key|value plus a newline, using the value's ToString; for example, an int 5 under "coins"
    /// becomes "coins|5\n".
    /// </summary>
    public static byte[] GetPlayerPrefData()
    {
        string dataToByteArray = string.Empty;
        foreach (KeyValuePair<string, object> pair in playerPrefs)
        {
            dataToByteArray += pair.Key + "|" + pair.Value.ToString() + "\n";
        }
        return Encoding.UTF8.GetBytes(dataToByteArray);
    }

    public static Dictionary<string, object> GetDictFromData(byte[] data)
    {
        string byteArrayToString = System.Text.Encoding.UTF8.GetString(data);
        Dictionary<string, object> dict = new Dictionary<string, object>();
        foreach (var s in byteArrayToString.Split('\n'))
        {
            if (string.IsNullOrEmpty(s)) continue;
            string[] kvp = s.Split('|');
            // Lines that do not split into exactly two parts are skipped, including any whose key
            // or value contains '|'. Every value comes back as a string.
            if (kvp.Length == 2)
            {
                dict.Add(kvp[0], kvp[1]);
            }
        }
        return dict;
    }

    /// <summary>
    /// Replaces the whole file with the current dictionary, then stamps lastSaveDate in memory and
    /// in PlayerPrefs.
    /// </summary>
    public static void Save()
    {
        byte[] data = GetPlayerPrefData();
        File.WriteAllBytes(filePath, data);
        SetLastSaveDate();
    }

    static void Load()
    {
        // With no file, an empty dictionary is created, so reads and writes work from the first
        // run.
        lastSaveDate = GetLastSaveDate();

        if (File.Exists(filePath))
        {
            byte[] data = File.ReadAllBytes(filePath);
            playerPrefs = GetDictFromData(data);
        }
        else
        {
            playerPrefs = new Dictionary<string, object>();
        }
    }

    public static void LoadSnapshot()
    {
        PlayGameServices.loadSnapshot(saveName);
        // Stays true until the load-succeeded or load-failed handler clears it.
        waitingForSnapshotToLoad = true;
    }

    public static void SaveSnapshot()
    {
        // Does nothing unless signed in; the bytes sent are those from GetPlayerPrefData, with the
        // last-known-good conflict policy.
        if (!PlayGameServices.isSignedIn()) return;

        byte[] data = GetPlayerPrefData();
        Dictionary<string, object> t = GetDictFromData(data);
        PlayGameServices.saveSnapshot(saveName, true, data,
            saveDescription, GPGSnapshotConflictPolicy.LAST_KNOWN_GOOD);
    }

    static void OnUserSignedIn(string userId)
    {
        // Recording the sign-in makes Init skip the automatic login on later runs.
        PlayerPrefs.SetInt(hasSignedIn, 1);
        LoadSnapshot();
    }

    static void OnUserSignInFailure(string error)
    {
    }

    static void OnSnapshotSaveSuccess()
    {
    }

    static void OnSnapshotSaveFailure(string error)
    {
    }

    static void OnSnapshotLoaded(GPGSnapshot snapshot)
    {
        waitingForSnapshotToLoad = false;

        // With no snapshot or no data, the local dictionary is kept as it is.
        if (snapshot == null || !snapshot.hasDataAvailable)
            return;

        Dictionary<string, object> loadedDict = GetDictFromData(snapshot.snapshotData);

        //cloud save has not changed since last sync
        DateTime date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // The timestamp counts milliseconds from the Unix epoch, so 1000 gives 00:00:01 UTC on 1
        // January 1970. Both sides are UTC, and an equal or later snapshot time lets the cloud
        // copy win.
        date = date.AddMilliseconds(snapshot.metadata.lastModifiedTimestamp);
        if (lastSaveDate > date)
            return;

        //find the keys with different values
        var differences = new List<object>();
        foreach (var kvp in loadedDict)
        {
            object loadedValue = kvp.Value;
            object value;
            playerPrefs.TryGetValue(kvp.Key, out value);
            if (value == null || !value.Equals(loadedValue))
            {
                differences.Add(kvp.Key);
            }
        }

		// The cloud copy replaces the whole dictionary, so keys that exist only locally are
		// dropped. Saving writes it to the local file and re-stamps, so a later snapshot that is
		// not newer than this sync gets skipped.
		playerPrefs = loadedDict;
        Save();
    }

    static void OnSnapshotLoadFailure(string error)
    {
        waitingForSnapshotToLoad = false;
    }

    #region Write and Read Methods ////////////////////////////////////////////////////////////

    public static bool HasKey(string key)
    {
        return playerPrefs.ContainsKey(key);
    }

    public static void DeleteKey(string key)
    {
        playerPrefs.Remove(key);
    }

    /// <summary>
    /// Values loaded from the file or the cloud are strings, so the value is parsed from its string
    /// form; a missing key or a value that does not parse returns defValue.
    /// </summary>
    public static int GetInt(string key, int defValue = 0)
    {
        object oResult = GetValue(key);
        int result;
        return ((oResult != null) && int.TryParse(oResult.ToString(), out result)) ? result : defValue;
    }

    public static void SetInt(string key, int value)
    {
        SetValue(key, value);
    }

    public static float GetFloat(string key, float defValue = 0)
    {
        object oResult = GetValue(key);
        float result;
        return ((oResult != null) && float.TryParse(oResult.ToString(), out result)) ? result : defValue;
    }

    public static void SetFloat(string key, float value)
    {
        SetValue(key, value);
    }

    /// <summary>
    /// Any stored type is returned through ToString.
    /// </summary>
    public static string GetString(string key, string defValue = "")
    {
        object oResult = GetValue(key);
        return (oResult != null) ? oResult.ToString() : defValue;
    }

    public static void SetString(string key, string value)
    {
        SetValue(key, value);
    }

    public static void SetValue(string key, object value)
    {
        if (playerPrefs == null) // this happens when we try to write stuff before we've downloaded the prefs file
		{
            return;
		}

        if (playerPrefs.ContainsKey(key))
        {
            playerPrefs[key] = value;
        }
        else
        {
            playerPrefs.Add(key, value);
        }
    }

    public static object GetValue(string key)
    {
        if (playerPrefs == null) // this happens when we try to read stuff before we've downloaded the prefs file
		{
            return null;
		}

        if (playerPrefs.ContainsKey(key))
        {
            return playerPrefs[key];
        }
        return null;
    }

    #endregion

    #region Timestamps

    /// <summary>
    /// The stored text is a DateTime.ToBinary value; if it is missing or does not parse,
    /// DateTime.MinValue is returned, so any snapshot counts as newer than the local data.
    /// </summary>
    private static DateTime GetLastSaveDate()
    {
        string dateText = PlayerPrefs.GetString(lastSaveDateKey, string.Empty);
        if (!string.IsNullOrEmpty(dateText))
        {
            long ticks = 0;
            if (long.TryParse(dateText, out ticks))
            {
                return DateTime.FromBinary(ticks);
            }
        }

        return DateTime.MinValue;
    }

    private static void SetLastSaveDate()
    {
        lastSaveDate = DateTime.Now.ToUniversalTime();

        PlayerPrefs.SetString(lastSaveDateKey, lastSaveDate.ToBinary().ToString());
    }

    #endregion

    public static void ClearPlayerPrefs()
    {
        // Empties the dictionary and at once overwrites the file with no entries; the cloud
        // snapshot is left unchanged here.
        playerPrefs.Clear();

        AndroidPrefs.Save();
    }
}
