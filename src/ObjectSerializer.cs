using UnityEngine;

/// <summary>
/// Reads an object of type T from a data asset (see Core.AssetBundleUtil).
/// </summary>
public class ObjectSerializer<T> where T : class
{
    public T GetSerializedObjectFromTextAsset(TextAsset asset)
    {
        return Core.AssetBundleUtil.Deserialize<T>(asset);
    }
}
