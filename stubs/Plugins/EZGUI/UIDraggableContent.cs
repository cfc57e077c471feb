// Stand-in for the EZ GUI toolkit: UIDraggableContent (content dragged and zoomed in a view) and its container.
using UnityEngine;

/// <summary>Content that can be dragged and zoomed in a viewable area; keeps its position and zoom.</summary>
public class UIDraggableContent : MonoBehaviour, IUIObject
{
	public Vector2 viewableArea;
	public float zoomStep = 0.25f;
	public float minZoom = 0.5f;
	public float maxZoom = 2f;
	public object data;

	bool m_controlIsEnabled = true;
	float m_zoom = 1f;
	Vector3 m_scrollPos;
	EZInputDelegate m_input;
	EZValueChangedDelegate m_changed;

	public object Data
	{
		get { return data; }
		set { data = value; }
	}

	public bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		set { m_controlIsEnabled = value; }
	}

	public float currentZoom { get { return m_zoom; } }

	/// <summary>Where the view is centred on the content.</summary>
	public Vector3 ScrollPos { get { return m_scrollPos; } }

	public void ScrollToPos(Vector3 pos) { ScrollToPos(pos, false); }

	public void ScrollToPos(Vector3 pos, bool instant) { m_scrollPos = pos; }

	public void Zoom(float zoom) { m_zoom = Mathf.Clamp(zoom, minZoom, maxZoom); }

	public void ZoomIn() { Zoom(m_zoom + zoomStep); }

	public void ZoomOut() { Zoom(m_zoom - zoomStep); }

	public void UpdateContentSize() { }

	public void UpdateCamera() { }

	public void SetInputDelegate(EZInputDelegate del) { m_input = del; }

	public void AddInputDelegate(EZInputDelegate del) { m_input += del; }

	public void RemoveInputDelegate(EZInputDelegate del) { m_input -= del; }

	public void SetValueChangedDelegate(EZValueChangedDelegate del) { m_changed = del; }

	public void AddValueChangedDelegate(EZValueChangedDelegate del) { m_changed += del; }

	public void RemoveValueChangedDelegate(EZValueChangedDelegate del) { m_changed -= del; }
}

/// <summary>The container of draggable content; keeps its size.</summary>
public class UIDraggableContentContainer : MonoBehaviour
{
	public float width;
	public float height;

	public void SetSize(float width, float height)
	{
		this.width = width;
		this.height = height;
	}
}
