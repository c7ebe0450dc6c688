/*
 * Declares a callback type taking a SliceableObject and its total slice count.
 */
using UnityEngine;

public delegate void OnObjectDicedDelegate(SliceableObject f, int totalSlices);
