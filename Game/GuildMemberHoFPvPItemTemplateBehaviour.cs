/*
 * Fills one row of the PvP list with rank, name, honour, battles and crowns, and binds its details
 * button to the caller's handler with the member id as button data.
 */
using UnityEngine;
using SOLNOZO.Model;

public class GuildMemberHoFPvPItemTemplateBehaviour : UnityEngine.MonoBehaviour {
	
	public SpriteText number;
	public PackedSprite honorIcon;
	public SpriteText honorName;
	public SpriteText playersName;
	public SpriteText battles;
	public SpriteText crowns;
	public UIButton details;

	public void SetHonorIcon(int level)
	{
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
	
	public void SetBattles(int number)
	{
		this.battles.Text = "[#fef896]" + number.ToString();
	}
	
	public void SetCrowns(int number)
	{
		// Crowns get one prefix when positive, another when negative and none at zero, so 0 shows
		// as a plain 0.
		this.crowns.Text = (number > 0 ? "[#9bff01]" : number < 0 ? "[#fe5a59]" : string.Empty) + number.ToString();
	}
	
	public void SetupMoreButton(int id, EZValueChangedDelegate action)
	{
		this.details.SetValueChangedDelegate(action);
		this.details.data = id;
	}
}
