using UnityEngine;

// The currencies' definitions, an asset that the village scene refers to.
public class CurrencyDefinitions : ScriptableObject
{
}
