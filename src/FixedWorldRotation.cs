using UnityEngine;

/// <summary>
/// Simple script that forces the current game object into a given orientation.
/// NOTE: Execute in edit mode, meaning Update is called in the designer.
/// Do not create game object copies off assets that migh contain this!
/// </summary>
[ExecuteInEditMode]
public partial class FixedWorldRotation : MonoBehaviour
{
    /// <summary>
    /// Overrides rotation after all updates to other states have been properly executed
    /// </summary>
    void Update()
    {
        // Also, this cannot be an overriden function, hence the lack of base.Update()
        transform.rotation = Quaternion.Euler(m_WorldRotation);
    }
}
