using UnityEngine;

public class CenteredButtonLayout : MonoBehaviour 
{
	public Transform alignmentBorder;		//box that has to lay inside flags borders
	public int defaultSpacing;				//default spacing between elements
	public int minSpacing;					//min spacing between elements
	public int spacingStep;					//change spacing in each iteration
	public float scalingStep;				//how much decrease scale on every step (on x and y axis)
	public float elementWidth;				//element width without scaling
	public float elementY, elementZ;		//default z and y coords (local coords)
	
	public void AlignButtons()
	{
		transform.localScale = new Vector3(1, 1, 1);
		
		if (PositionWithSpacing(defaultSpacing))
			return;
		
		for (int spacing = defaultSpacing - spacingStep; spacing >= minSpacing; spacing-=spacingStep)
		{
			if (PositionWithSpacing(spacing))
				return;
		}
		
		Vector3 localScale = transform.localScale;
		while (true)
		{
			localScale.x -= scalingStep;
			localScale.y -= scalingStep;
			transform.localScale = localScale;
			if (CheckBorder())
				break;
		}
	}
	
	private bool PositionWithSpacing(int spacingToUse)
	{
		int chCount = transform.childCount;
		
		int startPos = -(spacingToUse * chCount / 2) + (spacingToUse / 2);
		for (int i = 0; i < chCount; i++)
		{
			Transform child = transform.GetChild(i);
			child.localPosition =  new Vector3(startPos + spacingToUse * i, elementY, elementZ);
		}
		
		return CheckBorder();
	}
	
	private bool CheckBorder()
	{
        float borderEdge, edge;
        borderEdge = this.alignmentBorder.localPosition.x;
		Transform first = this.transform.GetChild(0);
		edge = (first.localPosition.x - elementWidth * 0.5f) * transform.localScale.x;
		
        return borderEdge <= edge;
	}
}
