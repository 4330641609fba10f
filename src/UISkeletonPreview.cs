using UnityEngine;

/// <summary>
/// A UI preview of a hero's Spine skeleton in the village.
/// </summary>
public class UISkeletonPreview : MonoBehaviour
{
}
