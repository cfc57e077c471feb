/*
 * Slides this object sideways as a followed transform turns, adding each frame's change in that
 * transform's rotation, times multiplier, to the local x position.
 */
using UnityEngine;

public class MoveOnRotationSprite : MonoBehaviour {

	public Transform toFollow;
	public float multiplier;
	private float lastFollowedRotation;
	private Vector3 currentPosition;
	
	// Use this for initialization
	void Start () {
		currentPosition = transform.localPosition;
		lastFollowedRotation = toFollow.localRotation.z;
	}
	
	// Update is called once per frame
	void Update () {
		// This is the z component of the local rotation quaternion, not an angle in degrees.
		float currentRotation = toFollow.localRotation.z;
		currentPosition.x += (currentRotation - lastFollowedRotation) * multiplier;
		lastFollowedRotation = currentRotation;
		transform.localPosition = currentPosition;
	}
}
