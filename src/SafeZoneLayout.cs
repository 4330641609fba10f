/*
 * Pads a horizontal layout group by the safe zone margins that SafeZoneManager returns for the
 * current screen, and centres its children. Fetching the zone also registers this layout with the
 * manager, which calls ChangeLayout again when the orientation changes. OnDestroy unregisters it.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(HorizontalLayoutGroup))]
public class SafeZoneLayout : MonoBehaviour
{
    [SerializeField]
    HorizontalLayoutGroup m_Layout = null;

    public void Awake()
    {
        ChangeLayout();
    }

    public void ChangeLayout()
    {
        // If no layout is assigned or no manager exists, nothing happens and the padding stays as
        // authored.
        if (m_Layout != null && SafeZoneManager.Instance != null)
        {
            var zone = SafeZoneManager.Instance.GetSafeZone(this);

            m_Layout.childAlignment = TextAnchor.MiddleCenter; 

            m_Layout.padding.top = zone.top;
            m_Layout.padding.bottom = zone.bottom;
            m_Layout.padding.right = zone.right;
            m_Layout.padding.left = zone.left;
        }
    }

    public void OnDestroy()
    {
        if (SafeZoneManager.Instance)
        {
            SafeZoneManager.Instance.RemoveLayout(this);
        }
    }

    public static void ForceRebuildLayout(GameObject obj)
    {
        // Find any safezonelayout inside our object
        SafeZoneLayout safeLayout = obj.GetComponentInChildren<SafeZoneLayout>();
        if (safeLayout == null)
        {
            // Not found, find in the parents
            safeLayout = obj.GetComponentInParent<SafeZoneLayout>();

        }

        if (safeLayout != null)
        {
            UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(safeLayout.transform as RectTransform);
        }
    }
}
