/*
 * Thin accessors for the asset bundle manager named by DMBundleUtil.ABM_CHAR. Create makes that
 * manager only if it is missing, then initializes it on every call, even when it already existed.
 */
using Core;

public static class CharABM
{
    public static bool Exists()
    {
        return Core.ABMs.Exists(DMBundleUtil.ABM_CHAR);
    }

    public static Core.ABM Get()
    {
        Core.ABM abm = Core.ABMs.Get(DMBundleUtil.ABM_CHAR);
        return abm;
    }

    public static Core.ABM Create(string baseURL)
    {
        if (!Exists())
        {
            Core.ABMs.Create(DMBundleUtil.ABM_CHAR);
        }
        
        Core.ABM abmCurr = Get();
        // With baseURL "root/", the manager reads from "root/characters/", with a size list named
        // "sizes_characters" and "sizes". The final false differs from the menus manager, which
        // passes true.
        abmCurr.Initialize(Str.Build(baseURL, DMBundleUtil.ABM_CHAR, "/"), Core.Str.Build("sizes_", DMBundleUtil.ABM_CHAR), "sizes", false);
        return abmCurr;
    }
}
