/*
 * Shows a queued reward confirmation, either as a gem and experience layout or as a free-gift
 * layout with several resources. Both Display methods fill the texts, add the caller's confirm and
 * cancel callbacks to events, and register OnScreenIsEmpty with the notification manager. That
 * callback later shows the popup and wires the OK button. OK fires confirm and clears both events,
 * so the Close that follows cannot also fire cancel.
 */
using SOLNOZO.Model;
using UnityEngine;

public delegate void OnRewardConfirmed(int id);

public class RewardConfirmationPopupBehaviour : GenericPopupBehaviour
{
    public UIButton OKButton;
    public GameObject StandardBackground;
    public SpriteText gemReward;
    public SpriteText xpReward;
    public SpriteText title;
    public SpriteText subtitle;
    public Transform gemIcon;
    public Transform expIcon;
    private bool returnToAchievement;
    private int id = -1;

    public GameObject FreeGiftBackground;
    public PackedSprite[] ResourceIcons;
    public SpriteText[] ResourceTexts;

    private event OnRewardConfirmed onRewardConfirmed;
    private event OnRewardConfirmed onRewardCanceled;

    public void Display(string title, int gem, int exp, int id, bool returnToAchievement, OnRewardConfirmed onRewardConfirmed, OnRewardConfirmed onRewardCanceled)
    {
        AdjustVisualsForFreeGift(false, 0);

        gemReward.Text = "+" + gem;
        xpReward.Text = "+" + exp;
        this.returnToAchievement = returnToAchievement;
        this.title.Text = title;
        this.id = id;
        // Callbacks are added rather than replaced and build up until OnButtonOk or Close clears them.
        this.onRewardConfirmed += onRewardConfirmed;
        this.onRewardCanceled += onRewardCanceled;

        // Move stuff if necessary.
        if(exp == 0)
        {
            // With no experience the gem row is centred at y 0 and the experience row hidden;
            // otherwise gems sit at y 48 above it.
            gemIcon.localPosition = new Vector3(gemIcon.localPosition.x,0f,gemIcon.localPosition.z);
            gemReward.transform.localPosition = new Vector3(gemReward.transform.localPosition.x,0,gemReward.transform.localPosition.z);
            expIcon.gameObject.SetActive(false);
            xpReward.gameObject.SetActive(false);
        }
        else
        {
            gemIcon.localPosition = new Vector3(gemIcon.localPosition.x,48f,gemIcon.localPosition.z);
            gemReward.transform.localPosition = new Vector3(gemReward.transform.localPosition.x,48f,gemReward.transform.localPosition.z);
            expIcon.gameObject.SetActive(true);
            xpReward.gameObject.SetActive(true);
        }
        // Nothing is shown yet; OnScreenIsEmpty runs once the notification manager finds the
        // screen free.
        GameManager.Instance.notificationManager.RegisterInQueue(new OnSceenIsEmpty(OnScreenIsEmpty));
    }

    public void DisplayFreeGift(string title, BuildingStats.BuildingProductionType[] resourceTypes, int[] resourceAmounts, int id, OnRewardConfirmed onRewardConfirmed, OnRewardConfirmed onRewardCanceled)
    {
        AdjustVisualsForFreeGift(true, resourceTypes.Length);

        for(int i = 0; i < resourceTypes.Length; i++)
        {
            // ResourceIcons and ResourceTexts are indexed by position, so each needs at least as
            // many entries as resourceTypes.
            int frameToSpawn = 2; // Gems.
            ResourceTexts[i].Text = "+" + resourceAmounts[i];

            switch(resourceTypes[i])
            {
                case BuildingStats.BuildingProductionType.Gold:
                    frameToSpawn = 0;
                    break;
                case BuildingStats.BuildingProductionType.Beer:
                    frameToSpawn = 1;
                    break;
                default:
                    break;
            }
            // Frame 0 is used for gold and frame 1 for beer; every other type keeps frame 2.
            ResourceIcons[i].SetFrame(0, frameToSpawn);
        }

        returnToAchievement = false;
        this.title.Text = title;
        this.id = id;
        this.onRewardConfirmed += onRewardConfirmed;
        this.onRewardCanceled += onRewardCanceled;

        GameManager.Instance.notificationManager.RegisterInQueue(new OnSceenIsEmpty(OnScreenIsEmpty));
    }

    private void AdjustVisualsForFreeGift(bool isFreeGift, int numberOfResources)
    {
        if(isFreeGift)
        {
            StandardBackground.SetActive(false);
            FreeGiftBackground.SetActive(true);
            subtitle.Text = "{reward_confirmation_received_gift}";
            FreeGiftBackground.GetComponent<LevelSwitcherBehaviour>().UpdateChildrenToLevel(numberOfResources, 0, false, false);
        }
        else
        {
            StandardBackground.SetActive(true);
            FreeGiftBackground.SetActive(false);
            subtitle.Text = "{reward_confirmation_received_reward}";
        }
    }

    public void OnScreenIsEmpty()
    {
        // Gifts listed in giftsToIgnore are never shown; an id of -1 bypasses this check.
        if(id >= 0 && GameManager.GetPlayerData().giftsToIgnore.Contains(id))
        {
            return;
        }
        Display();
        OKButton.SetValueChangedDelegate(OnButtonOk);
        SoundManager.Instance.PlaySound(104);
    }

    public override void Close()
    {
        // Cancel fires only when the popup closes without OK, because OnButtonOk clears the events
        // before closing.
        if(onRewardCanceled != null)
        {
            onRewardCanceled(id);
        }
        onRewardConfirmed = null;
        onRewardCanceled = null;
        base.Close();
    }

    public void OnButtonOk(IUIObject button)
    {
        if(onRewardConfirmed != null)
        {
            onRewardConfirmed(id);
        }
        onRewardConfirmed = null;
        onRewardCanceled = null;

        // When asked to return and the achievements panel exists, this popup closes without fading
        // and the achievement list is shown again.
        if(returnToAchievement && GetPopupWithoutActivation("Achievements Panel"))
        {
            CloseWithoutFading();
            AchievementPopupBehaviour achievementPopupBehaviour = GetPopup("Achievements Panel").GetComponent<AchievementPopupBehaviour>();
            achievementPopupBehaviour.Display();
        }
        else
        {
            Close();
        }
    }


    void OnDestroy()
    {
        if(GameManager.Instance.notificationManager)
        {
            // A new delegate over the same instance and method compares equal, so it removes the
            // one registered by Display.
            GameManager.Instance.notificationManager.UnregisterFromQueue(new OnSceenIsEmpty(OnScreenIsEmpty));
        }
    }
}
