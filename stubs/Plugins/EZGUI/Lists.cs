// Stand-in for the EZ GUI toolkit: UIScrollList and its items (UIListItemContainer, UIListItemFixedContainer).
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An item of a scroll list made of other objects. A tap calls its input and value-changed delegates,
/// then the value-changed delegates of its list (whose LastClickedControl it becomes).
/// </summary>
public class UIListItemContainer : ControlBase, IUIListObject
{
	int m_index;
	UIScrollList m_list;

	public int Index
	{
		get { return m_index; }
		set { m_index = value; }
	}

	public UIScrollList GetScrollList() { return m_list; }

	public void SetList(UIScrollList list) { m_list = list; }

	/// <summary>Makes an object (one the caller has put under this item, where it stays) part of this item's clipping, which draws nothing here.</summary>
	public void AddChild(GameObject go)
	{
	}

	/// <summary>Makes an object no longer part of this item's clipping; it stays where the caller put it.</summary>
	public void RemoveChild(GameObject go)
	{
	}

	protected override void Tapped()
	{
		base.Tapped();
		if (m_list != null)
			m_list.ItemTapped(this);
	}
}

/// <summary>A list item of fixed size.</summary>
public class UIListItemFixedContainer : UIListItemContainer
{
}

/// <summary>
/// A scrolling list: keeps its items in order (each made a child of the list and numbered by Index),
/// its scroll position and its delegates. Nothing scrolls on screen.
/// </summary>
public class UIScrollList : MonoBehaviour, IUIObject, ITappable
{
	public bool touchScroll = true;
	public bool repositionOnEnable = true;
	public Vector2 viewableArea;
	public object data;

	IUIListObject[] m_items = new IUIListObject[0];
	// typed object so that a clone's copy of it still names the original
	object m_itemsOwner;
	float m_scrollPos;
	bool m_controlIsEnabled = true;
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

	public int Count { get { return Items().Length; } }

	/// <summary>0 at the top of the list, 1 at its end.</summary>
	public float ScrollPosition
	{
		get { return m_scrollPos; }
		set { m_scrollPos = Mathf.Clamp01(value); }
	}

	/// <summary>How far the content reaches past the viewable area (nothing is laid out: none).</summary>
	public float ContentExtents { get { return 0f; } }

	/// <summary>The item tapped last.</summary>
	public IUIObject LastClickedControl { get; private set; }

	public void Start() { }

	public IUIListObject GetItem(int index)
	{
		IUIListObject[] items = Items();
		return index >= 0 && index < items.Length ? items[index] : null;
	}

	public void AddItem(IUIListObject item) { InsertItem(item, Items().Length); }

	public void AddItem(GameObject itemGO) { InsertItem(itemGO, Items().Length); }

	public void InsertItem(GameObject itemGO, int position) { InsertItem(ListObject(itemGO), position); }

	public void InsertItem(IUIListObject item, int position)
	{
		if (item == null)
			return;
		var items = new List<IUIListObject>(Items());
		items.Remove(item);
		items.Insert(Mathf.Clamp(position, 0, items.Count), item);
		m_items = items.ToArray();
		item.transform.parent = transform;
		item.gameObject.SetActive(true);
		if (item is UIListItemContainer c)
			c.SetList(this);
		Renumber();
	}

	/// <summary>Makes a new item from a prefab at the end of the list.</summary>
	public IUIListObject CreateItem(GameObject prefab) { return CreateItem(prefab, Items().Length); }

	public IUIListObject CreateItem(GameObject prefab, int position)
	{
		if (prefab == null)
			return null;
		var go = (GameObject)Instantiate(prefab);
		IUIListObject item = ListObject(go);
		InsertItem(item, position);
		return item;
	}

	public void RemoveItem(int index) { RemoveItem(index, false); }

	public void RemoveItem(int index, bool destroy) { RemoveItem(GetItem(index), destroy); }

	public void RemoveItem(int index, bool destroy, bool doNotReposition) { RemoveItem(GetItem(index), destroy); }

	public void RemoveItem(IUIListObject item) { RemoveItem(item, false); }

	public void RemoveItem(IUIListObject item, bool destroy) { RemoveItem(item, destroy, false); }

	/// <summary>Takes an item out of the list; kept (inactive, without parent) unless destroyed.</summary>
	public void RemoveItem(IUIListObject item, bool destroy, bool doNotReposition)
	{
		if (item == null || Array.IndexOf(Items(), item) < 0)
			return;
		m_items = Array.FindAll(m_items, i => i != item);
		Renumber();
		if (item is UIListItemContainer c)
			c.SetList(null);
		if (destroy)
		{
			Destroy(item.gameObject);
		}
		else
		{
			item.transform.parent = null;
			item.gameObject.SetActive(false);
		}
	}

	public void ClearList() { ClearList(true); }

	public void ClearList(bool destroy)
	{
		foreach (IUIListObject item in Items())
			RemoveItem(item, destroy);
		m_scrollPos = 0f;
	}

	public void ScrollToItem(int index, float scrollTime) { ScrollToItem(GetItem(index), scrollTime); }

	/// <summary>Scrolls at once to an item.</summary>
	public void ScrollToItem(IUIListObject item, float scrollTime)
	{
		int i = Array.IndexOf(Items(), item);
		if (i >= 0)
			ScrollPosition = m_items.Length > 1 ? i / (float)(m_items.Length - 1) : 0f;
	}

	public void ScrollListTo(float pos) { ScrollPosition = pos; }

	public void RepositionItems() { }

	public void SetupCameraAndSizes() { }

	public void UpdateCamera() { }

	public void SetInputDelegate(EZInputDelegate del) { m_input = del; }

	public void AddInputDelegate(EZInputDelegate del) { m_input += del; }

	public void RemoveInputDelegate(EZInputDelegate del) { m_input -= del; }

	public void SetValueChangedDelegate(EZValueChangedDelegate del) { m_changed = del; }

	public void AddValueChangedDelegate(EZValueChangedDelegate del) { m_changed += del; }

	public void RemoveValueChangedDelegate(EZValueChangedDelegate del) { m_changed -= del; }

	/// <summary>A tap on the list itself, at its position: its input delegates get it.</summary>
	bool ITappable.TakesTap { get { return m_controlIsEnabled; } }

	bool ITappable.TakeTap()
	{
		if (!m_controlIsEnabled)
			return false;
		EZControl.SendTap(this, m_input);
		return true;
	}

	internal void ItemTapped(IUIObject item)
	{
		LastClickedControl = item;
		if (m_controlIsEnabled)
			m_changed?.Invoke(this);
	}

	/// <summary>This list's own items (a clone starts with none, as the items are other objects).</summary>
	IUIListObject[] Items()
	{
		if (!ReferenceEquals(m_itemsOwner, this))
		{
			m_itemsOwner = this;
			m_items = new IUIListObject[0];
		}
		m_items = Array.FindAll(m_items, i => (i as UnityEngine.Object) != null);
		return m_items;
	}

	void Renumber()
	{
		for (int i = 0; i < m_items.Length; i++)
			m_items[i].Index = i;
	}

	/// <summary>The list item of an object; an object without one (missing art) becomes a blank container.</summary>
	static IUIListObject ListObject(GameObject go)
	{
		if (go == null)
			return null;
		foreach (Component c in go.GetComponents(typeof(Component)))
			if (c is IUIListObject item)
				return item;
		return go.AddComponent<UIListItemContainer>();
	}
}
