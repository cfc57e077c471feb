/*
 * Fills one row of the war list with rank, name, honour icon and name, wars fought, season points
 * and last war points. Its details button carries the member id for the caller's handler.
 */
using UnityEngine;
using SOLNOZO.Model;

public class GuildMemberHoFWarItemTemplateBehaviour : UnityEngine.MonoBehaviour {
	
	public SpriteText number;
	public PackedSprite honorIcon;
	public SpriteText honorName;
	public SpriteText playersName;
	public SpriteText warsFought;
	public SpriteText seasonPoints;
	public SpriteText lastWarPoints;
	public UIButton details;

	public void SetHonorIcon(int level)
	{
		// The level is zero-based here; the caller passes honourLevel - 1.
		this.honorIcon.SetFrame(0, level);
		this.honorName.Text = "{honor_" + SOLNOZO.Model.WorldStats.GetInstance().GetHonorStats()[level].GetName() + "}";
	}
	
	public void SetPlayerName(string name)
	{
		playersName.Text = name;
	}
	
	public void SetPlayerNumber(int number)
	{
		this.number.Text = number.ToString();
	}
	
	public void SetWarsFought(int number)
	{
		this.warsFought.Text = number.ToString();
	}
	
    public void SetSeasonPoints(int number)
    {
        // Signed values get one prefix above zero, another below zero and none at zero, so 4 and
        // -4 render with different prefixes. SetLastWarPoints uses the same rule.
        this.seasonPoints.Text = (number > 0 ? "[#9bff01]" : number < 0 ? "[#fe5a59]" : string.Empty) + number.ToString();
    }

    public void SetLastWarPoints(int number)
    {
        this.lastWarPoints.Text = (number > 0 ? "[#9bff01]" : number < 0 ? "[#fe5a59]" : string.Empty) + number.ToString();
    }
	
	public void SetupMoreButton(int id, EZValueChangedDelegate action)
	{
		this.details.SetValueChangedDelegate(action);
		this.details.data = id;
	}
}
