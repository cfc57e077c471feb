/*
 * Serializable blink settings: a position, a duration and a size range.
 */
using UnityEngine;

[System.Serializable]
public class BlinkData
{
	public Vector3 pos;
	public float blinkingTime;
	public Vector3 minSize;
	public Vector3 maxSize;
}
