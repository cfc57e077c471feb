// Stand-in for the EZ GUI toolkit: the interfaces, delegates, pointer data and transitions its controls share.
using System.Collections.Generic;
using UnityEngine;

public delegate void EZValueChangedDelegate(IUIObject obj);

public delegate void EZInputDelegate(ref POINTER_INFO ptr);

public delegate void EZKeyboardCommitDelegate(IKeyFocusable control);

/// <summary>What can be dragged and dropped: every control, with the data the game hangs on it.</summary>
public interface IEZDragDrop
{
	object Data { get; set; }
	GameObject gameObject { get; }
	Transform transform { get; }
}

public interface IUIObject : IEZDragDrop
{
	bool controlIsEnabled { get; set; }
	void SetInputDelegate(EZInputDelegate del);
	void AddInputDelegate(EZInputDelegate del);
	void RemoveInputDelegate(EZInputDelegate del);
	void SetValueChangedDelegate(EZValueChangedDelegate del);
	void AddValueChangedDelegate(EZValueChangedDelegate del);
	void RemoveValueChangedDelegate(EZValueChangedDelegate del);
}

public interface IUIListObject : IUIObject
{
	int Index { get; set; }
}

/// <summary>A control that takes keyboard text while it has the focus (UIManager.FocusObject).</summary>
public interface IKeyFocusable
{
	string Content { get; }
	string SetInputText(string text, ref int insertion);
	void Commit();
	void LostFocus();
}

public struct POINTER_INFO
{
	public enum INPUT_EVENT
	{
		NO_CHANGE,
		PRESS,
		RELEASE,
		TAP,
		MOVE,
		MOVE_OFF,
		RELEASE_OFF,
		RELEASE_OUTSIDE,
		DRAG
	}

	public INPUT_EVENT evt;
	public IUIObject targetObj;
	public Vector3 devicePos;
	public int id;
	public bool active;
	public bool isTap;
}

public class AnimParams
{
	public float delay;
	public float duration;
}

/// <summary>A panel transition: it plays in no time, so only its name and parameters are kept.</summary>
public class EZTransition
{
	public string name;
	public AnimParams[] animParams = new AnimParams[] { new AnimParams() };

	public EZTransition(string name) { this.name = name; }
}

/// <summary>Runs what the toolkit does "when an animation ends" at the end of the frame it started in.</summary>
internal class EZRunner : MonoBehaviour
{
	static EZRunner s_runner;
	static List<System.Action> s_pending = new List<System.Action>();

	internal static void Later(System.Action action)
	{
		if (s_runner == null)
		{
			var go = new GameObject("EZGUI Runner");
			DontDestroyOnLoad(go);
			s_runner = go.AddComponent<EZRunner>();
		}
		s_pending.Add(action);
	}

	void LateUpdate()
	{
		// what these start in turn ends at the end of the next frame
		List<System.Action> now = s_pending;
		s_pending = new List<System.Action>();
		foreach (System.Action a in now)
		{
			try
			{
				a();
			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
			}
		}
	}

	void OnDestroy()
	{
		if (s_runner == this)
			s_runner = null;
	}
}
