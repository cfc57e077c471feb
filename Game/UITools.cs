using UnityEngine;

public static class UITools
{
	//Update the level of all the children LevelSwitcherBehaviour in the hierarchy
	public static void UpdateAllChildrenLevelSwitcherBehaviour(Transform father, int level)
	{
		if(father == null)
		{
			return;
		}
		
		for(int i = 0; i < father.childCount; ++i)
		{
			LevelSwitcherBehaviour lb = father.GetChild(i).GetComponent<LevelSwitcherBehaviour>();
			
			if(lb != null)
			{
				lb.UpdateToLevel(level, 0, false);
			}
			
			UpdateAllChildrenLevelSwitcherBehaviour(father.GetChild(i).transform, level);
		}
	}
}
