/*
 * Forwards mouse-down clicks on this object's collider to the assigned handler, but only while
 * Clickable is set.
 */
using UnityEngine;

public class ClickableBlockCollider : MonoBehaviour
{
	public MouseHandler OnMouseClickEvent;

	public bool Clickable;

	public void Start()
	{
	}

	private void OnMouseDown()
	{
		if (this.OnMouseClickEvent != null && this.Clickable)
		{
			this.OnMouseClickEvent.Invoke();
		}
	}
}
