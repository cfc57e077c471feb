/*
 * Spins the object around its z axis by rotationSpeed degrees each frame, using the value read
 * once in Start.
 */
using UnityEngine;

public class RotateSprite : MonoBehaviour 
{
	#region Members
	//Rotation
	public float rotationSpeed = 3f;
	
	private Vector3 rotationVector;
	#endregion
	
	#region Protected_Methods
	private void Start()
	{
		rotationVector = new Vector3(0.0f, 0.0f, rotationSpeed);
	}
	
	private void Update()
	{
		transform.Rotate(rotationVector);
	}
	#endregion
}
