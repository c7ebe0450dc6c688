/*
 * Declares a parameterless void callback type used for tween completion notifications.
 */
using UnityEngine;

public delegate void TweenFinishedEventDelegate();
