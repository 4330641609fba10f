using UnityEngine;

/// <summary>
/// Drives a UISkeletonPreview in the village.
/// </summary>
public class SkeletonPreviewManager : MonoBehaviour
{
}
