// Stand-in for the Unity engine: scripts, coroutines and what they wait on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_awoken, m_started, m_onEnableCalled;
		internal readonly List<Coroutine> m_coroutines = new List<Coroutine>();
		internal readonly List<EngineLoop.Invocation> m_invokes = new List<EngineLoop.Invocation>();
		internal LinkedListNode<MonoBehaviour> m_node;

		public bool useGUILayout { get; set; } = true;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var co = new Coroutine(this, routine);
			m_coroutines.Add(co);
			EngineLoop.Advance(co);
			return co;
		}

		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = EngineLoop.FindMethod(GetType(), methodName, value == null ? 0 : 1) ?? EngineLoop.FindMethod(GetType(), methodName, 1);
			if (m == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
			// a method that gives back no routine has done its work in the call: nothing to run on
			if (routine == null)
				return null;
			Coroutine co = StartCoroutine(routine);
			if (co != null)
				co.methodName = methodName;
			return co;
		}

		public void StopCoroutine(string methodName) { m_coroutines.RemoveAll(c => c.methodName == methodName && c.Stop()); }

		public void StopCoroutine(IEnumerator routine) { m_coroutines.RemoveAll(c => c.root == routine && c.Stop()); }

		public void StopCoroutine(Coroutine routine) { m_coroutines.RemoveAll(c => c == routine && c.Stop()); }

		public void StopAllCoroutines() { m_coroutines.RemoveAll(c => c.Stop()); }

		public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, -1f); }

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			m_invokes.Add(new EngineLoop.Invocation { method = methodName, at = Time.time + time, rate = repeatRate });
		}

		public void CancelInvoke() { m_invokes.Clear(); }

		public void CancelInvoke(string methodName) { m_invokes.RemoveAll(i => i.method == methodName); }

		public bool IsInvoking(string methodName) { return m_invokes.Exists(i => i.method == methodName); }

		public bool IsInvoking() { return m_invokes.Count > 0; }

		public static void print(object message) { Debug.Log(message); }
	}

	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator root;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal string methodName;
		internal object waitingFor;
		internal float resumeAt;
		internal int yieldFrame, yieldPhase, yieldPass;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			root = routine;
			stack.Push(routine);
		}

		/// <summary>Ends the coroutine; true so that it can serve as a removal predicate.</summary>
		internal bool Stop()
		{
			done = true;
			stack.Clear();
			return true;
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public class AsyncOperation : YieldInstruction
	{
		internal Func<bool> doneWhen = () => true;

		public bool isDone { get { return doneWhen(); } }
		/// <summary>
		/// progress is only 0 or 1 here, read from isDone, unlike Unity, where a load that is under
		/// way reports values between them.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
		public bool allowSceneActivation { get; set; } = true;
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}
}
