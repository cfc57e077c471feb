/*
 * Fills one league row with the league number, logo frame league - 1 and shine alpha (league - 1)
 * / 5, which is 0 for league 1 and 1 for league 6. It also sets fixed name, requirement and reward
 * texts, and Start sets the reward icon to the gems character.
 */
using UnityEngine;
using SOLNOZO.Model;

public class LeagueDetailsBehaviour : MonoBehaviour {

	public SpriteText leagueNumber;
	public PackedSprite leagueLogo;
	public SpriteText leagueName;
	public PackedSprite logoShine;

	public SpriteText requiredValue;
	public SpriteText rewardValue;
	public SpriteText rewardIcon;

	void Start()
	{
		rewardIcon.Text = WorldStats.GetCurrencyCharacter(ShopStats.Currency.Gems);
	}

	public void SetLeague(int league)
	{
		leagueNumber.Text = league.ToString();
		
		leagueLogo.SetFrame(0, league-1);
		
		logoShine.SetColor(new Color(1.0f, 1.0f, 1.0f, (float)(league-1)/(float)5));
		
		leagueName.Text = "{League_6_Short}";
		
		requiredValue.Text = "+ " + 200 + " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Crowns);
		rewardValue.Text = 20.ToString();
	}
}
