using UnityEngine;

/// <summary>
/// Row data that gives its own cell size instead of the scroll box's shared content size.
/// </summary>
public interface ScrollBox2SizeOverride
{
    Vector2 Size { get; }
}
