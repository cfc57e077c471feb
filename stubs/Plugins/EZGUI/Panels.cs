// Stand-in for the EZ GUI toolkit: panels (UIPanelBase, UIPanel), UIPanelManager and EZAnimator.
using UnityEngine;

public class UIPanelManager : MonoBehaviour
{
	public enum SHOW_MODE
	{
		BringInForward,
		BringInBack,
		DismissForward,
		DismissBack
	}
}

/// <summary>
/// A panel. Bringing it in makes its game object active and dismissing it inactive, at once; the
/// transition then ends at the end of the frame, calling the delegates added for it. A dismissed
/// panel is off the screen until it is brought in again, active or not.
/// </summary>
public class UIPanelBase : MonoBehaviour, IUIObject
{
	public delegate void TransitionCompleteDelegate(UIPanelBase panel, EZTransition transition);

	public object data;

	/// <summary>Whether a dismissed panel's object is deactivated (set per panel in the scene).</summary>
	public bool deactivateAllOnDismiss = true;

	EZTransition[] m_transitions;
	EZTransition m_running;
	int m_started;
	bool m_dismissed;
	bool m_controlIsEnabled = true;
	TransitionCompleteDelegate m_tempDelegates;
	TransitionCompleteDelegate m_delegates;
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

	public bool IsTransitioning { get { return m_running != null; } }

	/// <summary>Whether the panel was dismissed last (off the screen).</summary>
	internal bool Dismissed { get { return m_dismissed; } }

	/// <summary>The transitions, one for each SHOW_MODE in its order.</summary>
	public EZTransition[] Transitions
	{
		get
		{
			if (m_transitions == null)
				m_transitions = new[] { new EZTransition("Bring In Forward"), new EZTransition("Bring In Back"), new EZTransition("Dismiss Forward"), new EZTransition("Dismiss Back") };
			return m_transitions;
		}
	}

	public EZTransition GetTransition(int index) { return index >= 0 && index < Transitions.Length ? Transitions[index] : null; }

	public EZTransition GetTransition(UIPanelManager.SHOW_MODE mode) { return GetTransition((int)mode); }

	public EZTransition GetTransition(string name) { return System.Array.Find(Transitions, t => t.name == name); }

	public virtual void BringIn() { StartTransition(UIPanelManager.SHOW_MODE.BringInForward); }

	public virtual void Dismiss() { StartTransition(UIPanelManager.SHOW_MODE.DismissForward); }

	public void StartTransition(string name)
	{
		EZTransition t = GetTransition(name);
		if (t != null)
			StartTransition((UIPanelManager.SHOW_MODE)System.Array.IndexOf(Transitions, t));
	}

	public virtual void StartTransition(UIPanelManager.SHOW_MODE mode)
	{
		bool bringIn = mode == UIPanelManager.SHOW_MODE.BringInForward || mode == UIPanelManager.SHOW_MODE.BringInBack;
		m_dismissed = !bringIn;
		if (bringIn || deactivateAllOnDismiss)
			gameObject.SetActive(bringIn);
		EZTransition t = GetTransition(mode);
		m_running = t;
		int started = ++m_started;
		EZRunner.Later(() => EndTransition(t, started));
	}

	void EndTransition(EZTransition t, int started)
	{
		// a transition started since has taken this one's place
		if (started != m_started || this == null)
			return;
		m_running = null;
		TransitionCompleteDelegate temp = m_tempDelegates;
		m_tempDelegates = null;
		m_delegates?.Invoke(this, t);
		temp?.Invoke(this, t);
	}

	/// <summary>Adds a delegate called once, when the running (or next) transition ends.</summary>
	public void AddTempTransitionDelegate(TransitionCompleteDelegate del) { m_tempDelegates += del; }

	public void RemoveTempTransitionDelegate(TransitionCompleteDelegate del) { m_tempDelegates -= del; }

	public void AddTransitionEndDelegate(TransitionCompleteDelegate del) { m_delegates += del; }

	public void RemoveTransitionEndDelegate(TransitionCompleteDelegate del) { m_delegates -= del; }

	public void SetInputDelegate(EZInputDelegate del) { m_input = del; }

	public void AddInputDelegate(EZInputDelegate del) { m_input += del; }

	public void RemoveInputDelegate(EZInputDelegate del) { m_input -= del; }

	public void SetValueChangedDelegate(EZValueChangedDelegate del) { m_changed = del; }

	public void AddValueChangedDelegate(EZValueChangedDelegate del) { m_changed += del; }

	public void RemoveValueChangedDelegate(EZValueChangedDelegate del) { m_changed -= del; }
}

public class UIPanel : UIPanelBase
{
	/// <summary>Kept for the game, which marks stages of its own with it.</summary>
	public bool[] blockInput = new bool[0];
}

/// <summary>Plays EZ GUI animations: they end at once, so there is nothing to stop.</summary>
public class EZAnimator : MonoBehaviour
{
	static EZAnimator s_instance;

	public static EZAnimator instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = (EZAnimator)FindObjectOfType(typeof(EZAnimator));
				if (s_instance == null)
				{
					var go = new GameObject("EZAnimator");
					DontDestroyOnLoad(go);
					s_instance = go.AddComponent<EZAnimator>();
				}
			}
			return s_instance;
		}
	}

	public void Stop(GameObject obj) { }
}
