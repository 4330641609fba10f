/*
 * Lazily loads an array of key records from a text asset in an asset bundle and turns it into a
 * map from key ID to quantity. The parsed array is cached in a static field until Reset clears it,
 * after which the next GetDefaultKeys call loads it again.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DB
{
    public partial class NewUserKeyDB : MonoBehaviour
    {
        [System.Serializable]
        partial class keyImportObj
        {

        }

        public static void Reset()
        {
            s_keyData = null;
        }

        public static void InitFromEditor()
        {
        }

        public static void Init()
        {
            TextAsset keyJSONTextAsset = DBFileHelper.TestLoadFromAB("NewUserKeyDB");
            ObjectSerializer<keyImportObj[]> serializer = new ObjectSerializer<keyImportObj[]>();
            s_keyData = serializer.GetSerializedObjectFromTextAsset(keyJSONTextAsset);
        }

        private static void InitFromJSON()
        {
        }

        public static Dictionary<int, int> GetDefaultKeys()
        {
            // Loads on first use so callers need not call Init first.
            if (s_keyData == null)
            {
                Init();
            }
            Dictionary<int, int> keyIDToCount = new Dictionary<int, int>();
            // Checked again because Init can leave the field null, in which case an empty map is
            // returned.
            if (s_keyData != null)
            {
                for (int i = 0; i < s_keyData.Length; i++)
                {
                    // Dictionary.Add throws if two records share a keyID.
                    keyIDToCount.Add(s_keyData[i].keyID, s_keyData[i].quantity);
                }
            }
            return keyIDToCount;
        }
    }
}
