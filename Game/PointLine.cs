/*
 * Defines a singly linked list node holding a point and the next node.
 */
using UnityEngine;

internal class PointLine
{
	public Vector3 p;
	public PointLine next;
}
