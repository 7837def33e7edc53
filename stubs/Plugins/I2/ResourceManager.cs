// Stand-in for I2 Localization's ResourceManager: the list of bundle managers that localized assets may be loaded from.
using System.Collections.Generic;

namespace I2.Loc
{
    public class ResourceManager
    {
        private static ResourceManager instance;

        public static ResourceManager pInstance
        {
            get
            {
                if (instance == null)
                    instance = new ResourceManager();
                return instance;
            }
        }

        public List<IResourceManager_Bundles> mBundleManagers = new List<IResourceManager_Bundles>();
    }
}
