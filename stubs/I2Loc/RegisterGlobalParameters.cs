// Stands in for I2 Localization's RegisterGlobalParameters (I2.Loc): while enabled, the component gives
// LocalizationManager the values of the {[NAME]} parameters in translations.
using UnityEngine;

namespace I2.Loc
{
    public class RegisterGlobalParameters : MonoBehaviour
    {
        public virtual void OnEnable()
        {
            if (!LocalizationManager.ParamManagers.Contains(this)) LocalizationManager.ParamManagers.Add(this);
        }

        public virtual void OnDisable() => LocalizationManager.ParamManagers.Remove(this);

        public virtual string GetParameterValue(string ParamName) => null;
    }
}
