/*
 * Holds pet cost rows from server data and finds a row by its times_equipped value.
 * ByTimesEquipped builds a static times_equipped-to-row map from the base class data on first use.
 * OnClearStaticCache empties that map, so the next lookup builds it again.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

[System.Serializable]
public class GSPetCosts : GSStaticData<GSPetCosts>
{

    //////////////////////////////////////////
    //Vars from JSON
    //Static data sent down from server
    //Use JsonPropertyAttribute if your member name doesn't match the json name
    //////////////////////////////////////////
    public int cost;
    public int times_equipped;

    //////////////////////////////////////////
    //CONSTRUCTOR
    //////////////////////////////////////////
    public GSPetCosts()
    {
        
    }

    [JsonIgnore] 
    private static Dictionary<int, GSPetCosts> s_ByTimesEquipped = new Dictionary<int, GSPetCosts>();
    
    protected override void OnClearStaticCache()
    {
        base.OnClearStaticCache();
        s_ByTimesEquipped.Clear();
    }

    public static GSPetCosts ByTimesEquipped(int times)
    {
        // An empty map counts as not built yet. If data has no rows, the map stays empty, so every
        // call retries the build and then logs an error.
        if (s_ByTimesEquipped.Count <= 0)
        {
            if (data == null) return null;
            
            s_ByTimesEquipped = new Dictionary<int, GSPetCosts>(data.Count);
            foreach (var cost in data.Values)
                s_ByTimesEquipped[cost.times_equipped] = cost;
        }
        
        if (s_ByTimesEquipped.ContainsKey(times))
            return s_ByTimesEquipped[times];

        Debug.LogError("timesEquipped " + times + " was not found!");
        return null;
    }
}
