/*
 * Counts enabled HideLoading components by instance ID; LoadingHidden is true while at least one
 * is enabled.
 */
using System.Collections.Generic;

public class HideLoading : UnityEngine.MonoBehaviour
{
    public static bool LoadingHidden()
    {
        return s_ActiveInstances.Count > 0;
    }

    private void OnEnable()
    {
        s_ActiveInstances.Add(GetInstanceID());
    }

    private void OnDisable()
    {
        s_ActiveInstances.Remove(GetInstanceID());
    }

    static HashSet<int> s_ActiveInstances = new HashSet<int>();
}
