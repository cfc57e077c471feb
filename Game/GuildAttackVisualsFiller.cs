/*
 * Fills the guild-attack scouting panel and its previous/next opponent buttons from the shared
 * battle context. InitMainPanel brings the panel in and shows the defender, the current opponent's
 * rank, points and difficulty colour, and registers emblem placeholders for download.
 * SetPrevNextButton searches one direction from the current opponent for the nearest one still
 * attackable, and hides the button if there is none. Otherwise it shows that opponent and wires
 * the button. Clicking it makes that opponent current and starts loading the attack scene.
 */
using System;
using UnityEngine;
using SOLNOZO.Model;
using SOLNOZO.Helpers;

public class GuildAttackVisualsFiller : MonoBehaviour
{
    public SpriteText levelText;
    public SpriteText pointsText;
    public PackedSprite pointsIcon;
    public SpriteText guildNameText;
    public SpriteText nameText;
    public SpriteText rankText;
    public GameObject[] emblemPlaceholder;

    public SpriteText playerNameText;
    public SpriteText playerRankText;
    public PackedSprite playerPointsIcon;
    public SpriteText playerPointsText;

    UIButton m_attackButton;

    public void InitMainPanel()
    {
        GetComponent<UIPanel>().BringIn();

        BattleContext cont = GameManager.GetBattleContext();
        
        levelText.SetText(cont.Defender.level.Get().ToString());
        pointsText.SetText(cont.Attacker.War.CurrentOponentBattlePoints().ToString());
        guildNameText.SetText(GameManager.Instance.GuildWarData.oponentGuildName);
        nameText.SetText(cont.Defender.pseudo);
        // Opponent ids are zero-based, so rank is the id plus one.
        rankText.SetText("{rank} "+(cont.Attacker.War.CurrentOpponentId + 1));
        
        pointsIcon.SetColor( DifficultyLevelColor( cont.Attacker.War.GuildFightOpponents[cont.Attacker.War.CurrentOpponentId].CurrentDifficulty ) );
        
        foreach (var placeHold in emblemPlaceholder)
        {
            // Once each icon holder is downloaded, OnIconHolderDownloaded swaps the placeholder
            // for the opponent guild's emblem.
            GameManager.Instance.resourceManager.RegisterSpriteToUpdate(placeHold, "IconHolder", OnIconHolderDownloaded);
        }
    }
    public void SetPrevNextButton(bool next)
    {
        int oppToGo = SearchForAvailableOpponent(next);

        if (oppToGo == -1)
        {
            gameObject.SetActive(false);
            return;
        }

        WarData war = GameManager.GetBattleContext().Attacker.War;

        var opponent = war.GuildFightOpponents[oppToGo];

        playerNameText.SetText(opponent.Name );
        playerRankText.SetText("{rank} " + (oppToGo + 1));
        playerPointsIcon.SetColor( DifficultyLevelColor(opponent.CurrentDifficulty) );
        playerPointsText.SetText(war.OponentBattlePoints(oppToGo).ToString() );
                        
        // The button is cached so OnDestroy can detach the click delegate.
        m_attackButton = GetComponent<UIButton>();
        m_attackButton.SetValueChangedDelegate(OnScoutAttack);
        // The opponent index travels on the button's Data and is read back in OnScoutAttack.
        m_attackButton.Data = oppToGo;
        
    }

    int SearchForAvailableOpponent(bool next)
    {
        int offset = next ? 1 : -1;
        int oppToGo = -1;

        WarData war = GameManager.GetBattleContext().Attacker.War;

        // From current id 2, searching next checks 3, 4 and so on up to Count. Searching previous
        // checks 1 and then 0, and stops below 0. Opponents with difficulty 3 or more are skipped,
        // and -1 means none was found.
        int toCheck = war.CurrentOpponentId + offset;
        while (toCheck < war.GuildFightOpponents.Count)
        {
            if (toCheck < 0)
                break;

            if (war.GuildFightOpponents[toCheck].CurrentDifficulty < 3)
            {
                oppToGo = toCheck;
                break;
            }

            toCheck += offset;
        }
        return oppToGo;
    }

    void OnDestroy()
    {
        if (m_attackButton!= null)
            m_attackButton.SetValueChangedDelegate(null);
    }
    public void OnIconHolderDownloaded(GameObject placeholder, GameObject iconHolder)
    {
        AttackMapManager.ReplacePlaceholderWithGuildEmblem(placeholder, iconHolder, 
           GameManager.Instance.GuildWarData.oponentGuildEmblem);
    }
    
    /// <summary>
    /// Difficulty 0 is green and 1 is orange; every other value, including negatives, falls to red.
    /// </summary>
    public static Color DifficultyLevelColor(int level)
    {
        switch (level)
        {
            case 0: return new Color(0.517f, 0.713f, 0.09f, 1f);
            case 1: return new Color(0.968f, 0.627f, 0f, 1f);
            default: return new Color(0.996f, 0.203f, 0.125f, 1f);
        }
    }


    public void OnScoutAttack(IUIObject obj)
    {
        // The click object is cast to read Data, which SetPrevNextButton set to a boxed int index.
        int oppId = (int)((IEZDragDrop)obj).Data;
        WarData war = GameManager.GetBattleContext().Attacker.War;
                
        // This updates the shared war state, which InitMainPanel and SearchForAvailableOpponent
        // later read as the current opponent.
        war.CurrentOpponentId = oppId;

        // The scene loader takes the opponent's ID, not its list index.
        int playerId = war.GuildFightOpponents[oppId].ID;

        this.StartSecureCoroutine( GameManager.Instance.LoadAttackModeSceneWithWarBattleDataWithDelay(playerId, 
                                                        GameManager.Instance.GuildWarData), null);
        MapManager.FadeBlackBackground(-1, 0.6f, 0.2f, -3.5f, -1, 1, true, "{fade_searching}");
    }
}
