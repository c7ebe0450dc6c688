/*
 * Declares a void callback type that receives the released SpriteData instance.
 */
using UnityEngine;

public delegate void SpriteReleasedDelegate(SpriteData sprite);
