using System;
using UnityEngine;

/// <summary>
/// Where a tutorial step puts its focus highlight (anchors, pivot, position and scale) and the
/// text of its tip arrow.
/// </summary>
[Serializable]
public class TipArrowData
{
    public Vector2 arrowAnchorMin;
    public Vector2 arrowAnchorMax;
    public Vector2 arrowAnchorPivot;
    public Vector2 arrowAnchorPos;
    public Vector2 scale;
    public string arrowText;

    public TipArrowData(Vector2 arrowAnchorMin, Vector2 arrowAnchorMax, Vector2 arrowAnchorPivot, Vector2 arrowAnchorPos, Vector2 scale, string arrowText = null)
    {
        this.arrowAnchorMin = arrowAnchorMin;
        this.arrowAnchorMax = arrowAnchorMax;
        this.arrowAnchorPivot = arrowAnchorPivot;
        this.arrowAnchorPos = arrowAnchorPos;
        this.scale = scale;
        this.arrowText = arrowText;
    }
}
