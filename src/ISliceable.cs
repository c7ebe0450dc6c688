/*
 * Declares one slicing method taking start, end, a ray and a distance.
 */
using UnityEngine;

public interface ISliceable
{
    void HandleSlice(Vector3 start, Vector3 end, Ray r, float distance);
}
