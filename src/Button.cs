/*
 * Declares two button callback types: one takes no arguments, one takes a bool.
 */
using UnityEngine;

public delegate void ButtonReleaseInsideEvent();
public delegate void ButtonToggleEvent(bool isToggled);
