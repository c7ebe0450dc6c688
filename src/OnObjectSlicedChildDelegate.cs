/*
 * Declares a void callback type that receives parent and child SliceableObject arguments.
 */
using UnityEngine;

public delegate void OnObjectSlicedChildDelegate(SliceableObject parent, SliceableObject child);
