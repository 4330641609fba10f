/*
 * Loads spreadsheet-exported tables into per-type static caches. Each data set has a class GS plus
 * its name that derives from GSStaticData<T> with T itself. That class's static dictionary maps
 * row id to row and is filled from a text asset in the "gsbindata" bundle, merged across tabs when
 * GoogleSheets.MULTIPLE_TAB_DATASETS lists the set. Reads through data, ByID or IDExists reload
 * whenever the cache is null or LocalizationManager's language changed since the last fill.
 * RuntimeFill runs the row hooks and registers a row with GSStaticDataManager, whose Reset calls
 * ClearStaticCache on each registered row to drop that type's cache.
 */
using UnityEngine;
using System;
using System.Reflection;
using Core;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections;
using I2.Loc;

[Serializable]
public class GoogleSheetsSpreadsheetSet
{
    public List<GoogleSheetsSpreadsheetData> sheets;
}

[Serializable]
public class GoogleSheetsSpreadsheetData
{
    public string title;
    public string spreadsheetId;
    public List<string> tabNames;
}

[Serializable]
public abstract class GSStaticData
{
    /// <summary>
    /// Serves both as the bundle whose asset names LoadGSDataSets lists and as the manager name
    /// passed to MenusABM when a tab is loaded.
    /// </summary>
    public static readonly string GOOGLESHEETS_DATA_BUNDLE = "gsbindata";

    /// <summary>
    /// PostEditorFill runs on each row in FillAndSave and PostRuntimeFill on each row in
    /// RuntimeFill; the two Complete hooks run once, on the last row; ClearStaticCache runs from
    /// GSStaticDataManager.Reset.
    /// </summary>
    public abstract void PostEditorFill();
    public abstract void PostRuntimeFill();
    public abstract void PostRuntimeFillComplete();
    public abstract void PostEditorFillComplete();
    public abstract void ClearStaticCache();
}

public class GSStaticDataManager
{
    /// <summary>
    /// Called from RuntimeFill once per load, so a set loaded again without a Reset in between is
    /// registered again.
    /// </summary>
    public static void Register(GSStaticData gsData)
    {
        s_AllData.Add(gsData);
    }

    /// <summary>
    /// An exception from one ClearStaticCache is logged and does not stop the loop, so the
    /// remaining caches are still dropped; the list is then emptied and refills as sets load again.
    /// </summary>
    public static void Reset()
    {
        if (s_AllData == null)
        {
            Debug.LogError("ALL STATIC DATA WENT NULL");
        }

        for (int i = 0; i < s_AllData.Count; i++)
        {
            try
            {
                s_AllData[i].ClearStaticCache();
            }
            catch (Exception ex)
            {
                Debug.LogError("STATIC DATA MANAGER RESET: " + ex.Message + "\n" + ex.StackTrace);
            }
        }

        s_AllData.Clear();
    }

    /// <summary>
    /// Coroutine that preloads every data file in the bundle by calling EnsureLoadedFromBinary on
    /// the matching GS type; when GetAssetNames returns false it only logs a warning.
    /// </summary>
    public static IEnumerator LoadGSDataSets()
    {
        // Parameters to pass to the binary method. Intially we haven't got any parameters to pass.
        // If we add a parameter, we just add it to this array and it will then get passed down.
        object[] parameters = new object[0];

        HashSet<string> dataFileNames = null;
        string managerName = null;

        if (DMBundleUtil.GetAssetNames(GSStaticData.GOOGLESHEETS_DATA_BUNDLE, out dataFileNames, out managerName) == true)
        {
            float time = Time.realtimeSinceStartup;

            foreach (string dataFileName in dataFileNames)
            {
                // A file may be one tab of a multi-tab set, so it is mapped to the set name. If
                // set "Shop" lists tabs "Shop1" and "Shop2", both files resolve to GSShop, and
                // once the first has loaded the set, the second call does not reload it.
                var dataSetName = dataFileName;

                foreach (var datasetNameVar in GoogleSheets.MULTIPLE_TAB_DATASETS.Keys)
                {
                    if (GoogleSheets.MULTIPLE_TAB_DATASETS[datasetNameVar].Contains(dataFileName))
                    {
                        dataSetName = datasetNameVar;
                    }
                }

                // Type.GetType with a bare name searches only the calling assembly and the core
                // library, so a GS class must be in this assembly and outside any namespace to be
                // found.
                Type gsType = Type.GetType("GS" + dataSetName);

                if (gsType == null)
                {
                    Debug.LogError("GSStaticDataManager.LoadLargeDataSets: The asset bundle \"" + GSStaticData.GOOGLESHEETS_DATA_BUNDLE + "\" should only contain google sheets data but it contains \"" + dataFileName + "\" which is not a google sheet.");
                    continue;
                }

                // EnsureLoadedFromBinary is declared on the generic base, so FlattenHierarchy is
                // needed to find it from the subclass; it is static, so Invoke gets a null target,
                // and the empty parameters array matches its empty parameter list.
                var method = gsType.GetMethod("EnsureLoadedFromBinary", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                method.Invoke(null, parameters);

                // Never let the method run for more than 100ms
                if (Time.realtimeSinceStartup - time > 0.1f)
                {
                    // time is taken once before the loop and never reset, so after the first 100
                    // ms the coroutine yields after every further file, one data set per frame.
                    yield return null;
                }
            }
        }
        else
        {
            Debug.LogWarning("GSStaticData.LoadGSDataSets: Could not pre load data sets from the asset bundle \"" + GSStaticData.GOOGLESHEETS_DATA_BUNDLE + "\".");
        }

        yield return null;
    }

    private static List<GSStaticData> s_AllData = new List<GSStaticData>();
}

[Serializable]
public class GSStaticData<T> : GSStaticData where T : GSStaticData
{
    private static readonly string PATH_PREFIX = "Assets/ExternalData/bindata/Google Sheets/";
    private static readonly string PATH_SUFFIX = ".bytes";
    /// <summary>
    /// Sets named here are never read from binary: data only logs an error until RuntimeFill
    /// supplies them, and FillAndSave does not save them.
    /// </summary>
    private static readonly HashSet<string> serverOnly = new HashSet<string>
    {
        "Schedule"
    };

    public string id;
    /// <summary>
    /// Static fields of a generic class exist once per closed type, so each GS subclass has its own
    /// table name, language code and cache.
    /// </summary>
    protected static string _tableName = null;
    private static string _dataLanguageCode = null;
    private static Dictionary<string, T> s_Data = null;

    /// <summary>
    /// The type name without its "GS" prefix, worked out once: GSItem gives "Item", and a name
    /// without the prefix is used as it is.
    /// </summary>
    protected static string dataSetName
    {
        get
        {
            if (_tableName == null)
            {
                string tableName = typeof(T).Name;

                if (tableName.StartsWith("GS"))
                {
                    tableName = tableName.Substring(2);
                }

                _tableName = tableName;
            }

            return _tableName;
        }
    }

    private static bool dataFillRequired
    {
        get
        {
            // A fill is needed when nothing is cached or the current language code differs from
            // the one recorded at the last fill.
            return (s_Data == null || !Str.Equals(_dataLanguageCode, LocalizationManager.CurrentLanguageCode));
        }
    }

    /// <summary>
    /// Can still return null, when loading fails or a server-only set has not been filled yet.
    /// </summary>
    public static Dictionary<string, T> data
    {
        get
        {
            if (dataFillRequired)
            {
                if (!serverOnly.Contains(dataSetName))
                {
                    LoadFromBinary();
                }
                else
                {
                    Debug.LogError("Trying to retrieve data from server-only " + dataSetName + " before it's been filled");
                }
            }

            return s_Data;
        }
    }

    /// <summary>
    /// Returns null for a null or empty id, a missing table or an unknown id; only the unknown id
    /// is logged as an error.
    /// </summary>
    public static T ByID(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            Debug.Log("Id is null / empty");
            return null;
        }
        if (data == null)
        {
            Debug.Log("Data is null");
            return null;
        }
        if (!IDExists(id))
        {
            Debug.LogError(dataSetName + ": could not find id \"" + id + "\"", null);
            return null;
        }

        return data[id];
    }

    /// <summary>
    /// Takes the given dictionary as the cache without copying it and records the current language.
    /// It then runs PostRuntimeFill on each row in dictionary order and PostRuntimeFillComplete on
    /// the last row only; an empty dictionary skips both hooks.
    /// </summary>
    public static void RuntimeFill(Dictionary<string, T> data)
    {
        s_Data = data;
        _dataLanguageCode = LocalizationManager.CurrentLanguageCode;

        T lastDatum = null;

        foreach (T datum in s_Data.Values)
        {
            datum.PostRuntimeFill();
            lastDatum = datum;
        }

        if (lastDatum != null)
        {
            lastDatum.PostRuntimeFillComplete();
        }

        GSStaticDataManager.Register(lastDatum);
    }

    /// <summary>
    /// Editor path: raw rows keyed by id and then by column go through JSON into typed rows, the
    /// edit hooks run, and sets that are not server-only are saved. Returns this tab's indented
    /// JSON, except for a multi-tab set, which is reloaded from all its tabs so the compact JSON
    /// returned covers the merged set.
    /// </summary>
    public static string FillAndSave(string tabName, Dictionary<string, Dictionary<string, object>> rawData)
    {
        string jsonString = JsonConvert.SerializeObject(rawData, Formatting.Indented);

        Debug.Log(dataSetName + ":\n" + jsonString);

        JsonSerializerSettings settings = new JsonSerializerSettings();
        // Lets enum fields be read from their names in the JSON text rather than only from
        // numbers.
        settings.Converters.Add(new StringEnumConverter { CamelCaseText = true });
        settings.Converters.Add(new ServerManager.BoolConverter());
        Dictionary<string, T> dataMap = JsonConvert.DeserializeObject<Dictionary<string, T>>(jsonString, settings);

        T lastDatum = null;

        foreach (T datum in dataMap.Values)
        {
            datum.PostEditorFill();
            lastDatum = datum;
        }

        if (lastDatum != null)
        {
            lastDatum.PostEditorFillComplete();
        }

        bool inServerOnlySet = serverOnly.Contains(dataSetName);
        bool isMultipleTabDataSet = GoogleSheets.MULTIPLE_TAB_DATASETS.ContainsKey(dataSetName);

        if (!inServerOnlySet)
        {
            SaveToBinary(tabName, dataMap);

            if (isMultipleTabDataSet)
            {
                LoadFromBinary();
                string serializedMergedData = JsonConvert.SerializeObject(s_Data);
                return serializedMergedData;
            }
        }
        else
        {
            if (isMultipleTabDataSet)
            {
                Debug.LogError("GSStaticData.FillAndSave: Data sets CAN NOT be both server only and multiple tabs. The data set \"" + dataSetName + "\" is marked as such.");
            }
        }

        return jsonString;
    }

    public static string CreateEditorPath(string tabName)
    {
        return (PATH_PREFIX + tabName + PATH_SUFFIX);
    }

    public static void SaveToBinary(string tabName, Dictionary<string, T> data)
    {
        Debug.LogError("Can't save binary data outside Unity");
    }

    /// <summary>
    /// Returns true when a load was attempted, even one that failed, and false when the cache
    /// already matches the current language. LoadGSDataSets finds it by name through reflection, so
    /// it must stay public, static and parameterless.
    /// </summary>
    public static bool EnsureLoadedFromBinary()
    {
        if (dataFillRequired)
        {
            LoadFromBinary();
            return true;
        }

        return false;
    }

    /// <summary>
    /// For a multi-tab set every listed tab must load. One failed tab means nothing is merged and
    /// the method returns before RuntimeFill, leaving the previous cache and language code
    /// untouched; a cache that was due for a fill stays due, so the next read tries again.
    /// </summary>
    public static void LoadFromBinary()
    {
        Dictionary<string, T> data = null;

        if (GoogleSheets.MULTIPLE_TAB_DATASETS.ContainsKey(dataSetName))
        {
            bool atLeastOneNull = false;

            // HashSet compares dictionaries by reference, so each loaded tab is kept. Its
            // enumeration order is not defined, and that order decides which tab wins a duplicate
            // id in MergePartialDataSets.
            HashSet<Dictionary<string, T>> successfulPartialDataSets = new HashSet<Dictionary<string, T>>();
            List<string> tabNames = GoogleSheets.MULTIPLE_TAB_DATASETS[dataSetName];

            foreach (string tabName in tabNames)
            {
                Dictionary<string, T> partialDataSet = LoadDataSet(tabName);

                if (partialDataSet == null)
                {
                    atLeastOneNull = true;
                    // Each tab's outcome goes to Str.AddLine, and the log message at the end
                    // includes Str.Finish().
                    Str.AddLine(tabName, " - FAILED");
                    continue;
                }

                Str.AddLine(tabName);
                successfulPartialDataSets.Add(partialDataSet);
            }

            if (!atLeastOneNull)
            {
                data = MergePartialDataSets(successfulPartialDataSets);
            }

            if (data == null)
            {
                Debug.LogError("GSStaticData.LoadFromBinary: Failed to load data set \"" + dataSetName + "\" from multiple binaries.\n" + Str.Finish());
                return;
            }

            Debug.Log("GSStaticData.LoadFromBinary: Loaded data set \"" + dataSetName + "\" from multiple binaries.\n" + Str.Finish());
        }
        else
        {
            data = LoadDataSet(dataSetName);

            if (data == null)
            {
                Debug.LogError("GSStaticData.LoadFromBinary: Failed loading data set \"" + dataSetName + "\" from single binary.");
                return;
            }

            Debug.Log("GSStaticData.LoadFromBinary: Loaded data set \"" + dataSetName + "\" from single binary.");
        }

        RuntimeFill(data);
    }

    // ----------------------------------------------
    // Clear static cache on reset.
    // ----------------------------------------------

    public override void ClearStaticCache()
    {
        // Runs on one registered row but clears the static cache of its whole type, and
        // OnClearStaticCache lets a subclass drop its own static state at the same time.
        // _dataLanguageCode is left alone, since a null s_Data already forces a reload.
        s_Data = null;
        OnClearStaticCache();
    }

    protected virtual void OnClearStaticCache()
    {
    }

    // ----------------------------------------------
    // Dummy event unpacking functions
    // ----------------------------------------------

    public override void PostRuntimeFill()
    {
    }

    public override void PostEditorFill()
    {
    }

    public override void PostRuntimeFillComplete()
    {
    }

    public override void PostEditorFillComplete()
    {
    }

    public override string ToString()
    {
        // object.ToString gives the full runtime type name, so a GSItem row with id "12" prints as
        // "{GSItem} 12".
        return "{" + base.ToString() + "} " + id;
    }

    public static bool IDExists(string id)
    {
        // Reading data can trigger a load, so the first call may load the whole set.
        return (id != null && data != null && data.ContainsKey(id));
    }

    /// <summary>
    /// Copies every row into one dictionary. A repeated id is logged as an error, and the row
    /// merged later replaces the earlier one; for id "7" in two tabs, the tab the set enumerates
    /// last is kept.
    /// </summary>
    private static Dictionary<string, T> MergePartialDataSets(HashSet<Dictionary<string, T>> partialDataSets)
    {
        var mergedDataSet = new Dictionary<string, T>();

        // Merge data together
        foreach (var partialDataSet in partialDataSets)
        {
            foreach (string key in partialDataSet.Keys)
            {
                if (mergedDataSet.ContainsKey(key))
                {
                    Debug.LogError("GSStaticData.MergePartialDataSets: The data set \"" + dataSetName + "\" containse multiple entries under the same id \"" + key + "\".");
                }

                mergedDataSet[key] = partialDataSet[key];
            }
        }

        return mergedDataSet;
    }

    private static Dictionary<string, T> LoadDataSetFromAssets(string tabName)
    {
        Dictionary<string, T> data = null;

        Debug.LogError("This function should never be called outside of the editor.");

        return data;
    }

    /// <summary>
    /// Returns null with an error log when MenusABM does not exist yet or the tab's TextAsset
    /// cannot be loaded from the gsbindata manager; a failed deserialize is logged and its result
    /// returned as is.
    /// </summary>
    private static Dictionary<string, T> LoadDataSetFromABMS(string tabName)
    {
        if (MenusABM.Exists() == false)
        {
            Debug.LogError("ABM does not exist yet");
            return null;
        }

        string managerName = GSStaticData.GOOGLESHEETS_DATA_BUNDLE;

        TextAsset serializedData = MenusABM.Get().LoadAsset<TextAsset>(managerName, tabName);

        if (serializedData == null)
        {
            Debug.LogError("Trying to access " + tabName + " before its assetbundle is loaded.");
            return null;
        }

        Dictionary<string, T> data = Core.AssetBundleUtil.Deserialize<Dictionary<string, T>>(serializedData);

        if (data == null)
        {
            Debug.LogError("Unable to deserialize a binary file " + tabName);
        }

        return data;
    }

    /// <summary>
    /// Every tab load goes through here, for single and multi-tab sets alike.
    /// </summary>
    private static Dictionary<string, T> LoadDataSet(string tabName)
    {
        return (LoadDataSetFromABMS(tabName));
    }

}
