/*
 * Guild titan static data with an int ByID shortcut that fills localizedName from name after
 * runtime fill, but only once the post-intro localization source is loaded.
 */
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class GSGuildTitan : GSStaticData<GSGuildTitan> {
    #region Public Fields
    public long unlock_cost_coins;
    public string name;
    public string localizedName;
    public string statusIcon;

    #region Public Methods

    public static GSGuildTitan ByID(int id)
    {
        // Forwards to the string-keyed ByID, so 7 looks up "7".
        return ByID(id.ToString());
    }
    #endregion

    public override void PostRuntimeFill()
    {
        // Until this flag is set, localizedName keeps whatever value was loaded.
        if (LocalizationManager.postIntroSourceLoaded)
        {
            localizedName = LocUtil.Localize(name); 
        }
        base.PostRuntimeFill();
    }
    private static Dictionary<string, GSGuildTitan> byID = new Dictionary<string, GSGuildTitan>();
    #endregion
}
