// Stand-in for I2 Localization's LanguageSource: the component that holds terms in a scene; the terms come from Localization.csv (see LocalizationManager).
using UnityEngine;

namespace I2.Loc
{
    public class LanguageSource : MonoBehaviour
    {
    }
}
