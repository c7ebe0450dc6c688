/*
 * Declares object classes; ModeSpecific's value 5 equals Normal | Special bitwise.
 */
using UnityEngine;

public enum SliceableObjectClass
{
	None = 0,	
	Normal = 1,
	Hazard = 2,
	Special = 4,
	ModeSpecific = 0x05,
}
