/*
 * Sets a building prop's sprite animation, position and scale for a given level, reading per-level
 * arrays at index level-1. UpdateToLevel applies this to one object. UpdateChildrenToLevel passes
 * the same level to each direct child that has this component, and to their descendants when
 * recursive. A position of zero in x and y means the prop is hidden at that level.
 */
using UnityEngine;

public class LevelSwitcherBehaviour : MonoBehaviour {

	public Vector3[] Positions;
	public Vector3[] Scales;
	public bool changeScale;
	public bool changeAnim;
    public bool changePositionInSpriteOffset = true;
	public int currentLevel;


	public virtual void UpdateToLevel(int level, int frame = 0, bool hideBuilding = false)
	{
		// Level must be at least 1. If Positions doesn't cover the level, the animation and
		// position are left unchanged.
		if(Positions!=null && Positions.Length>level-1)
		{

			PackedSprite spr=GetComponent<PackedSprite>();
            if(!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }
            if(changeAnim)
            {
                // SetFrame is called only when the animation, the frame or the atlas mode differ
                // from what is wanted.
                if(spr.CurAnimIndex!=level-1 || spr.GetCurAnim()==null || spr.GetCurAnim().GetCurPosition()!=frame || spr.runtimeAtlasMode != RuntimeAtlasMode.NORMAL)
                {
                    // Levels beyond the last animation use the last one: with three animations,
                    // level 5 shows animation 2.
                    if(spr.animations.Length>=level)
                    {
                	   spr.SetFrame(level-1, frame);
                    }
                    else
                    {
                        spr.SetFrame(spr.animations.Length-1, frame);
                    }
                }
            }

            // The object was activated above and is hidden here again when hideBuilding is set or
            // the position's x and y are both zero.
            gameObject.SetActive(!hideBuilding && (Positions[level - 1].x != 0 || Positions[level - 1].y != 0));

            if (changePositionInSpriteOffset)
            {
                spr.SetOffset(Positions[level - 1]);
            }
            else
            {
                // A FloatingButton is also passed the new position through UpdateStartPosition.
                FloatingButton fb = GetComponent<FloatingButton>();
                if(fb != null)
                {
                    transform.localPosition = Positions[level - 1];
                    fb.UpdateStartPosition(Positions[level - 1]);
                }
                else
                {
                    transform.localPosition = Positions[level - 1];
                }
            }
		}

		// Scale is checked separately from Positions, so it can apply even when the position step
		// was skipped.
		if(changeScale && Scales.Length>level-1)
		{
            transform.localScale = Scales[level-1];
		}
	}

    public void UpdateChildrenToLevel(int level, int frame = 0, bool hideBuilding = false, bool recursively = false) {
        for (int i=0; i<transform.childCount; i++) {
            LevelSwitcherBehaviour lswitcher = transform.GetChild(i).GetComponent<LevelSwitcherBehaviour>();
            if (lswitcher!=null) {
                lswitcher.UpdateToLevel(level, frame, hideBuilding);
                if (recursively) {
                    lswitcher.UpdateChildrenToLevel(level, frame, hideBuilding, recursively);
                }
            }
        }
    }

    public void UpdateVisibility(int level, bool hideBuilding) {
        // Uses the same visibility rule as UpdateToLevel, without changing the frame or position.
        if(Positions.Length > level - 1) {
            gameObject.SetActive(!hideBuilding && (Positions[level - 1].x != 0 || Positions[level - 1].y != 0));
        }
    }
	public void ChangeSpriteFrame(int frame)
	{
		// Unlike UpdateToLevel, this indexes from zero: frame 0 selects Positions[0], Scales[0]
		// and animation 0.
		currentLevel=frame;
		if(!gameObject.activeSelf)
		{
				gameObject.SetActive(true);
		}
		PackedSprite spr=GetComponent<PackedSprite>();

		if(Positions.Length>currentLevel)
		{			
			spr.offset=Positions[currentLevel];
		}

		if(Scales.Length>currentLevel)
		{
			transform.localScale=Scales[currentLevel];
		}

		spr.SetFrame(currentLevel, 0);
		
	}
}
