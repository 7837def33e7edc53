// Stand-in for I2 Localization's RegisterGlobalParameters: a component that supplies parameter values; subclasses override GetParameterValue.
using UnityEngine;

namespace I2.Loc
{
    public class RegisterGlobalParameters : MonoBehaviour, ILocalizationParamsManager
    {
        public virtual string GetParameterValue(string ParamName)
        {
            return null;
        }
    }
}
