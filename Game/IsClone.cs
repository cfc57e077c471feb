/*
 * Empty component whose only meaning is its presence on an object.
 */
using UnityEngine;

public class IsClone : MonoBehaviour
{
	
}
