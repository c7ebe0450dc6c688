/*
 * Declares a void callback type that takes a single float lerp value.
 */
using UnityEngine;

public delegate void CustomTweenHandlerDelegate(float lerp);
