// Stand-in for Prime31's Play Game Services plug-in (cloud-save sign-in service): never signed in; sign-in, load and save fail, each answered on a later frame through GPGManager's events.
namespace Prime31
{
    public static class PlayGameServices
    {
        private const string NotSignedIn = "not signed in";

        public static bool isSignedIn()
        {
            return false;
        }

        public static void attemptSilentAuthentication()
        {
            GPGManager.Post(GPGManager.Failure.AuthenticationFailed, NotSignedIn);
        }

        public static void loadSnapshot(string snapshotName)
        {
            GPGManager.Post(GPGManager.Failure.LoadSnapshotFailed, NotSignedIn);
        }

        public static void saveSnapshot(string snapshotName, bool createIfMissing, byte[] data, string description, GPGSnapshotConflictPolicy conflictPolicy)
        {
            GPGManager.Post(GPGManager.Failure.SaveSnapshotFailed, NotSignedIn);
        }
    }

    public enum GPGSnapshotConflictPolicy
    {
        LAST_KNOWN_GOOD,
    }

    public class GPGSnapshot
    {
        public bool hasDataAvailable;
        public byte[] snapshotData;
        public GPGSnapshotMetadata metadata;
    }

    public class GPGSnapshotMetadata
    {
        /// <summary>
        /// Milliseconds since 1970-01-01 UTC.
        /// </summary>
        public long lastModifiedTimestamp;
    }
}
