using UnityEngine;

/// <summary>
/// Aggregation class; not attached to anything
/// Used to store a currently displayed TouchTrail
/// </summary>
public sealed class TouchTrail
{
    public Transform TrailTransform;
    public TrailRenderer TrailRenderer;

    /// <summary>
    /// Expects the object's renderer to be a TrailRenderer; the cast throws otherwise.
    /// </summary>
    public TouchTrail(GameObject go)
    {
        TrailRenderer = (TrailRenderer)go.renderer;
        TrailTransform = go.transform;
    }
}
