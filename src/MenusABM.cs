/*
 * Thin accessors for the asset bundle manager named by DMBundleUtil.ABM_MENUS. Create makes that
 * manager only if it is missing, then initializes it on every call.
 */
using Core;

public static class MenusABM
{
    public static bool Exists()
    {
        return Core.ABMs.Exists(DMBundleUtil.ABM_MENUS);
    }

    public static Core.ABM Get()
    {
        Core.ABM abm = Core.ABMs.Get(DMBundleUtil.ABM_MENUS);
        return abm;
    }

    public static Core.ABM Create(string baseURL)
    {
        if (!Exists())
        {
            Core.ABMs.Create(DMBundleUtil.ABM_MENUS);
        }
        
        Core.ABM abmCurr = Get();
        // With baseURL "root/", the manager reads from "root/menus/". Unlike the environment and
        // character managers, it passes true as the last argument.
        abmCurr.Initialize(Str.Build(baseURL, DMBundleUtil.ABM_MENUS, "/"), Core.Str.Build("sizes_", DMBundleUtil.ABM_MENUS), "sizes", true);
        return abmCurr;
    }
}
