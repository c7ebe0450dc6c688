/*
 * Declares three timing modes: none, time between steps, or total time.
 */
using UnityEngine;

public enum SequenceComboTimeMode
{
	NoTimeRequirement,
	RequireTimeBetween,
	RequireTimeTotal,
}
