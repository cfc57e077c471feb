/*
 * At startup, scales the sprite uniformly so its width fills the main orthographic camera's view.
 */
using UnityEngine;

public class LoadingScreenResizer : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		Sprite backgroundSprite = GetComponent<Sprite>();
		
		Camera cam = Camera.main;
		float height = cam.orthographicSize * 2f;
		// Example: size 5 gives height 10; at 1920×1080, width is about 17.8.
		float width = height / Screen.height * Screen.width;
		float xScale = width / backgroundSprite.width;
		transform.localScale = new Vector3 (xScale, xScale, 1f);
	}
}
