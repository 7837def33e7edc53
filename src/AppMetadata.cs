using UnityEngine;

/// <summary>
/// Provides app metadata inferred from the application version.
/// </summary>
public static class AppMetadata
{
  private static int versionNumber;

  /// <summary>
  /// Value access to the version number extracted from the application version
  /// </summary>
  public static int VersionNumber
  {
    get
    {
      return versionNumber;
    }
  }

  /// <summary>
  /// Extracts information from the application version.
  /// </summary>
  [RuntimeInitializeOnLoadMethod]
  private static void Init()
  {
    string raw = Application.version;
    string rawNumeric = string.Empty;
    // Keeps digits only and drops separators, so "1.2.3" gives 123 and "2.10" gives 210.
    for (int i = 0; i < raw.Length; ++i)
    {
      char c = raw[i];
      if (char.IsDigit(c))
      {
        rawNumeric += c;
      }
    }

    // On an empty or overflowing digit string TryParse fails and the version number stays 0.
    if (!int.TryParse(rawNumeric, out versionNumber))
    {
      Debug.LogErrorFormat("Failed to distill version number from '{0}'", raw);
    }
  }
}
