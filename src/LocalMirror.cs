using UnityEngine;
using Core;

[ExecuteInEditMode]
public partial class LocalMirror : MonoBehaviour
{
    /////////// PRIVATE MEMBERS ///////////
    private void OnEnable()
    {
        // Editor should look right without Play.
        Update();
    }

    private void Update()
    {
        SetupMirror();
        OrganizeHeirarchy();
        ReflectInMirror();
    }

    /// <summary>
    /// Finds/Creates the necessary objects for mirroring
    /// </summary>
    private void SetupMirror()
    {
        // Setup the mirror if there isn't one already
        if (m_Mirror == null)
        {
            // The mirror is added as a sibling of this object, and this object is then moved under
            // it.
            m_Mirror = new GameObject(gameObject.name + "_Mirror").transform;
            m_Mirror.SetParent(transform.parent);
        }
        
        // Create origin if not already created
        if (m_Origin == null)
        {
            // The origin keeps the starting pose; it is taken once and then used as the source for
            // every reflection.
            m_Origin = new GameObject(gameObject.name + "_Origin").transform;
            m_Origin.position = transform.position;
            m_Origin.rotation = transform.rotation;

        }
    }

    /// <summary>
    /// Makes sure the game object is a child of the end mirror
    /// </summary>
    private void OrganizeHeirarchy()
    {
        // Ensure mirror originates at the current mirror's origin
        m_Mirror.localPosition = Vector3.zero;
        m_Mirror.localRotation = Quaternion.identity;
        if (m_Mirror.parent != null)
        {
            // Only the signs of the parent's scale are copied, so the mirror flips the same axes
            // without changing size.
            m_Mirror.localScale = new Vector3(Mathf.Sign(m_Mirror.parent.localScale.x), Mathf.Sign(m_Mirror.parent.localScale.y), Mathf.Sign(m_Mirror.parent.localScale.z));
        }

        m_Origin.SetParent(m_Mirror);
        // Parenting runs every update, so changes made by hand in the hierarchy are undone.
        transform.SetParent(m_Mirror);
    }

    /// <summary>
    /// Reflects the game object off of the mirror
    /// </summary>
    private void ReflectInMirror()
    {
        // Reflect the source transform (local game object's origin) off of the mirror
        SimpleTransform origin = new SimpleTransform(m_Origin);
        // A separate reflection is applied for each negative axis, so two flipped axes reflect
        // twice.
        if (m_Mirror.transform.localScale.x < 0)
        {
            // Reflect gate transform
            origin = SimpleTransform.FudgedReflect3D(origin, m_Mirror.position, m_Mirror.right);
        }

        if (m_Mirror.transform.localScale.y < 0)
        {
            origin = SimpleTransform.FudgedReflect3D(origin, m_Mirror.position, m_Mirror.up);
        }

        if (m_Mirror.transform.localScale.z < 0)
        {
            origin = SimpleTransform.FudgedReflect3D(origin, m_Mirror.position, m_Mirror.forward);
        }

        // The reflected pose is written back to this object each update, in edit mode too.
        origin.SetTransform(transform);
    }
}
