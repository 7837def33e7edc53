// Stand-in for the Parse SDK's ParseInstallation: this device's installation object; nothing is sent anywhere.
namespace Parse
{
    [ParseClassName("_Installation")]
    public class ParseInstallation : ParseObject
    {
        private static ParseInstallation current;

        public static ParseInstallation CurrentInstallation
        {
            get
            {
                if (current == null)
                    current = new ParseInstallation();
                return current;
            }
        }
    }
}
