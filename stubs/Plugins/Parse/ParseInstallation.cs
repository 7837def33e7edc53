// Stand-in for the Parse SDK's ParseInstallation: this device's installation object; nothing is sent anywhere.
namespace Parse
{
    [ParseClassName("_Installation")]
    public class ParseInstallation : ParseObject
    {
        private static ParseInstallation current;
        private static int currentRun;

        public static ParseInstallation CurrentInstallation
        {
            get
            {
                // One installation a run of the player, as one a process start on a device.
                if (current == null || currentRun != UnityEngine.EngineHost.Resets)
                {
                    current = new ParseInstallation();
                    currentRun = UnityEngine.EngineHost.Resets;
                }
                return current;
            }
        }
    }
}
