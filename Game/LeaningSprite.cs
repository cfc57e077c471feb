/*
 * Sways the object by writing a sine of time into its rotation's z component every frame.
 */
using UnityEngine;

public class LeaningSprite : MonoBehaviour
{
	public float leanLimit;
	public float speed;
	private float desyncAngle;
	
	private Quaternion currentRotation;
	
	// Use this for initialization
	void Start ()
	{
		currentRotation = transform.rotation;
		// A random phase from 0 to about 6.25 keeps identical sprites from swaying in step.
		desyncAngle = 0.031415926f * Random.Range(0, 200);
	}
	
	// Update is called once per frame
	void Update()
	{
		currentRotation.z = leanLimit * Mathf.Sin(desyncAngle + speed*(float)Time.time);
		transform.rotation = currentRotation;
	}
}
