// Stand-in for the Flurry analytics plug-in (KHD.FlurryAnalytics): takes the session and events and records nothing.
using System.Collections.Generic;

namespace KHD
{
    public class FlurryAnalytics
    {
        private static FlurryAnalytics instance;

        public static FlurryAnalytics Instance
        {
            get
            {
                if (instance == null)
                    instance = new FlurryAnalytics();
                return instance;
            }
        }

        public void StartSession(string iOSApiKey, string androidApiKey, bool sendErrorsToFlurry)
        {
        }

        public void LogEventWithParameters(string eventName, Dictionary<string, string> parameters)
        {
        }
    }
}
