/*
 * Moves an object on a sine wave around its starting local position, up to multX and multY on x
 * and y, keeping its current z.
 */
using UnityEngine;

public class SinMovement : MonoBehaviour {
	
	public float multX;
	public float multY;
	public float speed;
	
	private Vector3 startPos;
	private bool returning;
	
	// Use this for initialization
	void Start () {
		startPos = transform.localPosition;
	}
	
	// Update is called once per frame
	void Update () {
		// Both axes share one phase, so two nonzero multipliers trace a straight diagonal. Speed 2
		// gives a period of about 3.14 seconds.
		transform.localPosition = 
			new Vector3(startPos.x + ((multX == 0) ? 0 : multX*Mathf.Sin(Time.time*speed)),
						startPos.y + ((multY == 0) ? 0 : multY*Mathf.Sin(Time.time*speed)),
						transform.localPosition.z);
		
	}
}
