/*
 * Names GUI animation sides and the appear animations built from scale, translate, rotate and
 * alpha.
 */
using UnityEngine;

public enum GUIAnimSide
{
	Left, 
	Right, 
	Top, 
	Bottom, 
	TopLeft,
	TopRight,
	BottomLeft,
	BottomRight,
	Center
}

public enum GUIAppearAnimation
{
	None,
	Scale,
	Translate,
	ScaleAndTranslate,
	ScaleAndRotate,
	ScaleRotateAndTranslate,
	Alpha,
	ScaleAlpha,
	ScaleAlphaAndTranslate
}
