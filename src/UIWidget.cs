/*
 * Horizontal and vertical alignment options; each enum has its own Center member.
 */
using UnityEngine;

public enum HorizontalAlignments
{
	Left,
	Right,
	Center,
}

public enum VerticalAlignments
{
	Top,
	Bottom,
	Center,
}
