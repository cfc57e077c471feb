// Stand-in for the DeltaDNA SDK's in-game messaging (Layer, BackgroundLayer, IPopup) that the game's ButtonsLayer builds on.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DeltaDNA.Messaging
{
	/// <summary>A popup shown by the messaging SDK.</summary>
	public interface IPopup
	{
	}

	/// <summary>One layer of a popup, with the actions its buttons run (they do nothing here).</summary>
	public class Layer : MonoBehaviour
	{
		protected IPopup _popup;
		protected List<Action> _actions = new List<Action>();
		protected int _depth;

		protected void RegisterAction() { _actions.Add(() => { }); }

		protected void RegisterAction(Dictionary<string, object> action, string id) { _actions.Add(() => { }); }
	}

	/// <summary>The background of a popup: where it stands on screen and how much it is scaled.</summary>
	public class BackgroundLayer : Layer
	{
		public Rect Position { get; set; }
		public float Scale { get; set; } = 1f;
	}
}
