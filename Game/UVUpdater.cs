/*
 * Refreshes the UVs of every assigned sprite each frame.
 */
using UnityEngine;

public class UVUpdater : MonoBehaviour 
{
	public SpriteBase[] sprites;
	
	void Update() 
	{
		foreach(SpriteBase sprite in sprites)
		{
			sprite.UpdateUVs();
		}
	}
}
