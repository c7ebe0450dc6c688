/*
 * Declares a parameterless void callback type used for sprite animation notifications.
 */
using UnityEngine;

public delegate void SpriteAnimationCallback();
