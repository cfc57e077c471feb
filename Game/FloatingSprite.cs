/*
 * Bobs floatingElement by floatLimit·sin(speed·time) and gives each nonfloating element the
 * opposite offset; floatLimit 5 swings between -5 and 5.
 */
using UnityEngine;

public class FloatingSprite : MonoBehaviour
{
	public float floatLimit;
	public float speed;
	public Transform floatingElement;
	public Transform[] nonfloatingElements;

	// Update is called once per frame
	void Update ()
	{
		Vector3 position = new Vector3(0, floatLimit * Mathf.Sin(speed * Time.time), 0);
		floatingElement.localPosition = position;
		
		position.y = -position.y;
		foreach(Transform element in nonfloatingElements)
			element.localPosition = position;
	}
}
