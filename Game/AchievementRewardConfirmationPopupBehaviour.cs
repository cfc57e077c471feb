/*
 * Plays the achievement reward confirmation. Display resets the counters and stars, derives a
 * timing scale from the level and the completed count, and starts two coroutines together.
 * StartAnimation counts gems and experience up while StarsAnimation brings in one, two or three
 * stars. EndAnimationCoroutine then shows the exact values, dismisses the stars and the panel, and
 * closes. A click jumps straight to the ending, and endingAnimationStarted keeps the ending from
 * running twice.
 */
using System.Collections;
using UnityEngine;

public class AchievementRewardConfirmationPopupBehaviour : GenericPopupBehaviour
{
    public SpriteText gemReward;
    public SpriteText xpReward;
    public SpriteText title;
    public UIPanel[] stars;
    public UIPanel gemIcon;
    public UIPanel expIcon;
    private bool endingAnimationStarted = false;
    public BoxCollider ClickCollider;
    private int gem = 0;
    private int exp = 0;
    private int level = 0;
    /// <summary>
    /// Scales every delay in StartAnimation and StarsAnimation; Display recomputes it each time.
    /// </summary>
    private float length = 1.333f;

    public void Display(int gem, int exp, int id, int level, int completedMissions)
    {
        gemReward.Text = "+ 0";
        xpReward.Text = "+ 0";
        endingAnimationStarted = false;
        this.gem = gem;
        this.exp = exp;
        // The stored level and StarsAnimation use level + 1, while the timing branches below test
        // the raw level.
        this.level = level + 1;
        // Timing shortens as the completed count grows. Level 3 with 10 completed gives -0.8 + 3.2
        // = 2.4, or 3.2 with 1 completed; the last branch gives 2.0 for 1 completed.
        if(level == 3)
        {
            length = (-0.8f * Mathf.Log10(completedMissions) + 3.2f);
        }
        else if(level == 2)
        {
            length = (-0.6f * Mathf.Log10(completedMissions) + 2.6f);
        }
        else
        {
            length = (-0.4f * Mathf.Log10(completedMissions) + 2f);
        }
        if(ClickCollider != null)
        {
            ClickCollider.gameObject.SetActive(true);
            // Every Display adds the handler and Close removes it, so each Display needs a
            // matching Close to avoid a double subscription.
            ClickCollider.GetComponent<ClickableBlockCollider>().OnMouseClickEvent += OnMouseClick;
        }
        foreach (UIPanel star in stars) //reset scales so we have a proper animation
        {
            star.transform.localScale = new Vector3(0,0,1);
        }
        // Stars 1 and 2 start wide at x ±330; the two-star case moves them in to ±200 before they
        // appear.
        stars[1].transform.localPosition = new Vector3(-330,stars[1].transform.localPosition.y,stars[1].transform.localPosition.z);
        stars[2].transform.localPosition = new Vector3(330,stars[2].transform.localPosition.y,stars[2].transform.localPosition.z);

        Display();
        SoundManager.Instance.PlaySound(104);
        this.StartSecureCoroutine(StartAnimation(gem,exp));
        this.StartSecureCoroutine(StarsAnimation(level + 1));
    }

    public IEnumerator StarsAnimation(int level)
    {
        // Level 1 shows only star 0, level 2 shows stars 1 and 2, and any other value shows all
        // three.
        yield return new WaitForSeconds(0.25f * length);
        if(level == 1)
        {
            yield return new WaitForSeconds(0.05f * length);
            stars[0].BringIn();
            yield return new WaitForSeconds(0.05f * length);
            stars[0].gameObject.GetComponent<ParticleGenerator>().InstantiateNewParticleCloud();
        } else if(level == 2)
        {
            stars[1].transform.localPosition = new Vector3(-200,stars[1].transform.localPosition.y,stars[1].transform.localPosition.z);
            stars[2].transform.localPosition = new Vector3(200,stars[2].transform.localPosition.y,stars[2].transform.localPosition.z);
            stars[1].BringIn();
            stars[1].gameObject.GetComponent<ParticleGenerator>().InstantiateNewParticleCloud();
            yield return new WaitForSeconds(0.2f * length);
            stars[2].BringIn();
            stars[2].gameObject.GetComponent<ParticleGenerator>().InstantiateNewParticleCloud();
        }
        else
        {
            stars[0].BringIn();
            stars[0].gameObject.GetComponent<ParticleGenerator>().InstantiateNewParticleCloud();
            yield return new WaitForSeconds(0.1f * length);
            stars[1].BringIn();
            stars[1].gameObject.GetComponent<ParticleGenerator>().InstantiateNewParticleCloud();
            yield return new WaitForSeconds(0.1f * length);
            stars[2].BringIn();
            stars[2].gameObject.GetComponent<ParticleGenerator>().InstantiateNewParticleCloud();
        }
    }

    public override void Close()
    {
        if(ClickCollider != null)
        {
            ClickCollider.GetComponent<ClickableBlockCollider>().OnMouseClickEvent -= OnMouseClick;
            ClickCollider.gameObject.SetActive(false);
        }

        // While achievements remain to collect, the popup closes without fading; otherwise it uses
        // the base close.
        if(GameManager.GetPlayerData().GetAchievementsNumberToCollect() > 0)
        {
            CloseWithoutFading();
        }
        else
        {
            base.Close();
        }
    }

    public IEnumerator StartAnimation(int gem,int exp)
    {
        yield return new WaitForSeconds(0.125f * length);
        // Counts rise linearly over 0.65 × length seconds; with gem 100, length 2 and i = 0.65 the
        // text is "+ 50". The loop can stop short of the full amount, so EndAnimationCoroutine
        // writes the exact totals.
        for(float i = 0; i <= 0.65f*length; i += Time.deltaTime)
        {
            gemReward.Text = ("+ " + ((int)(gem * (i / (0.65f * length)))));
            xpReward.Text = ("+ " + ((int)(exp * (i / (0.65f * length)))));
            yield return null;
        }
        yield return new WaitForSeconds (0.1f);
        // Skipped if a click has already started the ending.
        if(!endingAnimationStarted)
        {
            this.StartSecureCoroutine(EndAnimationCoroutine(gem,exp,level));
        }

    }

    public IEnumerator EndAnimationCoroutine(int gem, int exp,int level)
    {
        endingAnimationStarted = true;
        gemReward.Text = "+ " + gem;
        xpReward.Text = "+ " + exp;
        yield return new WaitForSeconds (0.1f);

        gemIcon.BringIn();
        expIcon.BringIn();
        yield return new WaitForSeconds (0.1f);
        // Scales are forced to 1 because a click can stop StarsAnimation before a star has been
        // brought in.
        if(level != 2)
        {
            stars[0].transform.localScale = new Vector3(1,1,1);
            stars[0].Dismiss();
            stars[0].gameObject.GetComponent<ParticleGenerator>().InstantiateNewParticleCloud();
        }
        if(level != 1)
        {
            stars[1].transform.localScale = new Vector3(1,1,1);
            stars[2].transform.localScale = new Vector3(1,1,1);

            if(level == 2)
            {
                stars[1].transform.localPosition = new Vector3(-200,stars[1].transform.localPosition.y,stars[1].transform.localPosition.z);
                stars[2].transform.localPosition = new Vector3(200,stars[2].transform.localPosition.y,stars[2].transform.localPosition.z);
            }

            stars[1].Dismiss();
            stars[1].gameObject.GetComponent<ParticleGenerator>().InstantiateNewParticleCloud();
            stars[2].Dismiss();
            stars[2].gameObject.GetComponent<ParticleGenerator>().InstantiateNewParticleCloud();
        }
        yield return new WaitForSeconds(0.5f);
        panel.Dismiss();
        yield return new WaitForSeconds(0.2f);
        Close();
    }

    public void OnMouseClick()
    {
        if(!endingAnimationStarted)
        {
            endingAnimationStarted = true;
            // Stops the counting and star coroutines so they cannot overwrite the final values or
            // bring in stars after the ending begins.
            StopAllCoroutines();
            this.StartSecureCoroutine(EndAnimationCoroutine(gem, exp, level));
        }
    }
}
