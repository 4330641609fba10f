// Stands in for I2 Localization's Localize component (I2.Loc): the text being localized, which a
// localization callback may change, and the ways a term's translation may be modified.
using UnityEngine;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        public enum TermModification { DontModify, ToUpper, ToLower }

        public static string MainTranslation;
    }
}
