/*
 * Thin accessors for the asset bundle manager named by DMBundleUtil.ABM_ENV. Create makes that
 * manager only if it is missing, then initializes it on every call.
 */
using Core;

public static class EnvABM
{
    public static bool Exists()
    {
        return Core.ABMs.Exists(DMBundleUtil.ABM_ENV);
    }

    public static Core.ABM Get()
    {
        Core.ABM abm = Core.ABMs.Get(DMBundleUtil.ABM_ENV);
        return abm;
    }

    public static Core.ABM Create(string baseURL)
    {
        if (!Exists())
        {
            Core.ABMs.Create(DMBundleUtil.ABM_ENV);
        }
        
        Core.ABM abmCurr = Get();
        // With baseURL "root/", the manager reads from "root/environments/", with a size list
        // named "sizes_environments" and "sizes". The final false differs from the menus manager,
        // which passes true.
        abmCurr.Initialize(Str.Build(baseURL, DMBundleUtil.ABM_ENV, "/"), Core.Str.Build("sizes_", DMBundleUtil.ABM_ENV), "sizes", false);
        return abmCurr;
    }
}
