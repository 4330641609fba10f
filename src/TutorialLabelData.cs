using System;
using UnityEngine;

/// <summary>
/// A timed text label of a tutorial step: where it sits, what it says (a localization term), and
/// its delay, fade-in, linger and fade-out times in seconds.
/// </summary>
[Serializable]
public class TutorialLabelData
{
    public Vector2 anchor;
    public Vector2 position;
    public string text;
    public float delay;
    public float fadeIn;
    public float linger;
    public float fadeOut;
}
