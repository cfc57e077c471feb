/*
 * Places image buttons over a scaled background, draws them each GUI pass and runs the matching
 * registered action when one is clicked. Init builds one screen rectangle per button; OnGUI walks
 * textures and rectangles by the same index.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DeltaDNA.Messaging
{
	internal class ButtonsLayer : Layer
	{
		List<Texture> _textures = new List<Texture>();
		List<Rect> _positions = new List<Rect>();
		
		public void Init(IPopup popup, Dictionary<string, object> orientation, List<Texture> textures, BackgroundLayer content, int depth)
		{
			this._popup = popup;
			this._depth = depth;
			
			object obj;
			if (orientation.TryGetValue("buttons", out obj)) {
				var buttons = obj as List<object>;
				for (int i = 0; i < buttons.Count; i ++) {
					var button = buttons[i] as Dictionary<string, object>;
					
					float x = 0, y = 0;
					object xObj;
					// The value must be a boxed long or the cast throws; e.g. x=100, Scale=0.5,
					// xMin=20 gives 70.
					if (button.TryGetValue("x", out xObj))
						x = (int)(long)xObj * content.Scale + content.Position.xMin;
					
					object yObj;
					if (button.TryGetValue("y", out yObj))
						y = (int)(long)yObj * content.Scale + content.Position.yMin;
					
					// Width and height come from textures[i], so textures must hold at least one
					// entry per button.
					this._positions.Add(new Rect(x, y, textures[i].width * content.Scale, textures[i].height * content.Scale));
					
					
					object actionObj;
					if (button.TryGetValue("action", out actionObj)) {
						this.RegisterAction((Dictionary<string, object>)actionObj, "button" + (i + 1));
					}
					else {
						this.RegisterAction();
					}
				}
				this._textures = textures;
			}
		}
		
		public void OnGUI()
		{
			GUI.depth = this._depth;
			
			// Without a "buttons" entry, _textures stays empty and nothing is drawn.
			for (int i = 0; i < this._textures.Count; i ++) {
				GUI.DrawTexture(this._positions[i], this._textures[i]);
				if (GUI.Button(this._positions[i], string.Empty, GUIStyle.none))
					this._actions[i](); // invoke
			}
		}
	}
}
