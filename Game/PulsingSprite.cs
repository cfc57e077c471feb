/*
 * Pulses an object's scale between minScale and maxScale at speed units per second, growing first,
 * with y kept equal to x and z left at its starting value.
 */
using UnityEngine;

public class PulsingSprite : MonoBehaviour {

	public float maxScale;
	public float minScale;
	
	public float speed;
	
	private Vector3 currScale;
	private bool shrinking;

	// Use this for initialization
	void Start () {
		this.currScale = this.transform.localScale;
		shrinking = false;
	}
	
	// Update is called once per frame
	void Update () {
		if (this.shrinking) {
			currScale.x += -(speed)*Time.deltaTime;
			if (currScale.x <= minScale) {
				currScale.x = minScale;
				this.shrinking = false;
			}
		} else {
			currScale.x += (speed)*Time.deltaTime;
			// Clamping before reversing stops a long frame from overshooting. A starting x above
			// maxScale snaps to maxScale on the first frame.
			if (currScale.x >= this.maxScale) {
				currScale.x = maxScale;
				this.shrinking = true;
			}
		}
		
		currScale.y = currScale.x;
		
		this.transform.localScale = currScale;
	}
}
