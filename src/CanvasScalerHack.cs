using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CanvasScalerHack
{
    //This should stop the bug where the bg image doesn't cover the top of the canvas

    public static IEnumerator fixCanvasScalerIssue()
    {
        // Changing each reference resolution by 1 and restoring it a frame later makes every
        // scaler recompute its layout. The method takes one frame per scaler.
        CanvasScaler[] scalers = Object.FindObjectsOfType<CanvasScaler>();

        foreach (CanvasScaler scaler in scalers)
        {
            Vector2 oldRes = scaler.referenceResolution;
            scaler.referenceResolution = new Vector2(oldRes.x, oldRes.y + 1);
            yield return null;
            scaler.referenceResolution = oldRes;
        }
    }
}
