/*
 * Fills one row of the donation list with rank number, player name, honour icon and name, the
 * three donation amounts and a details button bound to the caller's handler. Gold and beer get a
 * fixed markup prefix before the number shortened by WorldStats.ShortenBigNumber; units gets none.
 */
using UnityEngine;
using SOLNOZO.Model;

public class GuildMemberHoFDonationsItemTemplateBehaviour : UnityEngine.MonoBehaviour {
	
	public SpriteText number;
	public PackedSprite honorIcon;
	public SpriteText honorName;
	public SpriteText playersName;
	public SpriteText gold;
	public SpriteText beer;
	public SpriteText units;
	public UIButton details;

	/// <summary>
	/// The level is a zero-based index used both as the icon frame and into the honour stats list,
	/// whose name is wrapped in braces after an honor_ prefix.
	/// </summary>
	public void SetHonorIcon(int level)
	{
		this.honorIcon.SetFrame(0, level);
		this.honorName.Text = "{honor_" + SOLNOZO.Model.WorldStats.GetInstance().GetHonorStats()[level].GetName() + "}";
	}
	
	public void SetGold(long value)
	{
		gold.Text = "[#fef896]" + WorldStats.ShortenBigNumber(value);
	}
	
	public void SetBeer(long value)
	{
		beer.Text = "[#fcb66e]" + WorldStats.ShortenBigNumber(value);
	}
	
	public void SetUnits(long value)
	{
		units.Text = WorldStats.ShortenBigNumber(value);
	}
	
	public void SetPlayerName(string name)
	{
		playersName.Text = name;
	}
	
	public void SetPlayerNumber(int number)
	{
		this.number.Text = number.ToString();
	}
	
	/// <summary>
	/// Stores the member id in the button's data for the handler to read.
	/// </summary>
	public void SetupMoreButton(int id, EZValueChangedDelegate action)
	{
		this.details.SetValueChangedDelegate(action);
		this.details.data = id;
	}
}
