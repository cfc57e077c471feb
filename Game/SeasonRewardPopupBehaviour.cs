/*
 * Announces a season reward. Display fills in the total, base and bonus gems, the place shield,
 * and the guild league name and icon. It then queues OnScreenIsEmpty with the notification
 * manager, so the popup appears only when the screen is clear, and skips it if the gift id is on
 * the player's ignore list. Closing the popup hands the gift id to the confirmation callback
 * before the base close.
 */
using System;
using System.Linq;
using SOLNOZO.Model;
using UnityEngine;

/// <summary>
/// Class to hold everything having to do with the Season Reward Panel.
/// </summary>
public class SeasonRewardPopupBehaviour : GenericPopupBehaviour
{
    [SerializeField]
    private UIButton m_OKButton = null;
    [SerializeField]
    private SpriteText m_gemReward = null;
    [SerializeField]
    private SpriteText m_guildReward = null;
    [SerializeField]
    private SpriteText m_bonusReward = null;
    [SerializeField]
    private SpriteText m_place = null;
    [SerializeField]
    private SpriteText m_title = null;
    [SerializeField]
    private GameObject m_axes = null;
    [SerializeField]
    private GameObject[] m_shields = null;
    [SerializeField]
    private PackedSprite m_leagueIcon = null;
    [SerializeField]
    private SpriteText m_leagueName = null;

    private int m_id = -1;
    /// <summary>
    /// Set by Display and invoked with m_id on every Close.
    /// </summary>
    private Action<int> OnConfirm = null;
    
    public void Display(string title, int gem, int baseGem, int league, int place, int id, Action<int> confirmationCallback)
    {
        // The bonus is the part above the base reward. Example: gem 120 and baseGem 100 show
        // "+20". A zero bonus shows "0", and a negative one keeps only its own minus sign.
        int bonus = gem - baseGem;
        m_gemReward.Text = gem + " $ge";
        m_guildReward.Text = baseGem + " $ge";
        m_bonusReward.Text = (bonus <= 0 ? string.Empty : "+") + bonus + " $ge";
        m_title.Text = title;
        m_id = id;
        m_axes.SetActive(place == 0);
        OnConfirm = confirmationCallback;
        // Places 0-2 get their own shield. Every lower place shares shield 3 and shows its
        // one-based number, so place 7 is shown as "8".
        if (place < 3)
        {
            ShowShield(place);
        }
        else
        {
            ShowShield(3);
            m_place.Text = (place + 1).ToString();
        }
        GuildLeagueStats stats = WorldStats.GetInstance().GetGuildLeagueStatsByType(league);
        m_leagueName.Text = stats.GetName();
        // League types start at 1 and sprite frames at 0, hence league - 1.
        m_leagueIcon.SetFrame(0, league - 1);

        GameManager.Instance.notificationManager.RegisterInQueue(OnScreenIsEmpty);
    }

    private void ShowShield(int id)
    {
        for (int i = 0; i < m_shields.Length; ++i)
        {
            m_shields[i].SetActive(i == id);
        }
    }

    public void OnScreenIsEmpty()
    {
        // A negative id is never checked against giftsToIgnore. Otherwise a gift on that list is
        // not shown.
        if (m_id >= 0 && GameManager.GetPlayerData().giftsToIgnore.Contains(m_id))
        {
            return;
        }
        Display();
        m_OKButton.SetValueChangedDelegate(OnButtonOk);
        SoundManager.Instance.PlaySound(104);
    }

    public void OnButtonOk(IUIObject button)
    {
        Close();
    }

    public override void Close()
    {
        OnConfirm.Invoke(m_id);
        base.Close();
    }

    private void OnDestroy()
    {
        // The notification manager may already be gone when this object is destroyed, so it is
        // checked before unregistering.
        if(GameManager.Instance.notificationManager)
        {
            GameManager.Instance.notificationManager.UnregisterFromQueue(OnScreenIsEmpty);
        }
    }
}
