/*
 * Switches a progress bar's sprite frame, position and size to the values for a given level, then
 * lays out its icon, button and labels around the new width. Levels are 1-based: level n reads
 * Positions[n-1] and Scales[n-1], and each block runs only when its array has that entry.
 */
using UnityEngine;

public class ProgressBarLevelSwitcherBehaviour : LevelSwitcherBehaviour
{
	public GameObject Icon;
	public GameObject Button;
	public GameObject Label;
	public GameObject MaxLabel;
	public float ValueOffset;
	
	public override void UpdateToLevel(int level, int frame, bool hideBuilding)
	{
		if (Positions.Length > level - 1)
		{
			PackedSprite packedSprite = GetComponent<PackedSprite> ();

			if (changeAnim)
			{
				// The frame is set only when the animation index, the current animation or its
				// position differs, so a matching animation is not restarted.
				if(packedSprite.CurAnimIndex != level-1 || packedSprite.GetCurAnim () == null || packedSprite.GetCurAnim ().GetCurPosition () != frame)
                {
					packedSprite.SetFrame(level-1, frame);
                }
			}

            // A position of (0,0) for a level hides the bar, and so does hideBuilding.
            gameObject.SetActive(!hideBuilding && (this.Positions[level-1].x != 0 || this.Positions[level-1].y != 0));

			if (changePositionInSpriteOffset)
			{
				packedSprite.SetOffset(Positions[level - 1]);
			}
			else
			{
				FloatingButton component = GetComponent<FloatingButton> ();

				if (component != null)
				{
					transform.localPosition = Positions[level - 1];
					component.UpdateStartPosition(Positions[level-1]);
				}
				else
				{
					transform.localPosition = Positions[level - 1];
				}
			}
		}

		if (changeScale && Scales.Length > level - 1)
		{
			transform.GetComponent<UIProgressBar>().SetSize(Scales[level - 1].x, Scales[level - 1].y);
			
			if(Icon != null)
			{
				// The children are placed from the bar's half-width: for a width of 200 the icon
				// sits at x = -110 and the button at x = 128.
				Icon.transform.localPosition = new Vector3(-Scales[level - 1].x / 2 - 10, 0, -0.6f);
			}
			if(Button != null)
			{
				Button.transform.localPosition = new Vector3(Scales[level - 1].x / 2 + 28, 0, -0.6f);
			}
			if(Label != null)
			{
				Label.transform.localPosition = new Vector3(-Scales[level - 1].x / 2 + 50 + ValueOffset, 27, -0.6f);
			}
			if(MaxLabel != null)
			{
				MaxLabel.transform.localPosition = new Vector3(Scales[level - 1].x / 2 - 22, -20, -0.6f);
			}
		}
	}
}
