/*
 * Declares a void callback type that receives a single SliceableObject argument.
 */
using UnityEngine;

public delegate void OnObjectSlicedDelegate(SliceableObject f);
