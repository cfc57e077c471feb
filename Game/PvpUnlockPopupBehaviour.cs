/*
 * Celebrates the PvP unlock. Display queues the popup until the screen is free of other
 * notifications, then shows it, brings in three stars one after another with particle bursts, and
 * plays the reward music. While the popup is visible, Update pulses the shining sprites around
 * their original scales. OK closes the popup and shrinks the stars back to zero.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class PvpUnlockPopupBehaviour : GenericPopupBehaviour
{
    public UIButton ButtonOk;
    public PackedSprite Shining1;
    public PackedSprite Shining2;
    public PackedSprite Shining11;
    public PackedSprite Shining22;
    public PackedSprite Shining3;
    /// <summary>
    /// The original scales are captured in Start and multiplied each frame, so the pulse never
    /// compounds.
    /// </summary>
    Vector3 ShiningSize1;
    Vector3 ShiningSize2;
    Vector3 ShiningSize11;
    Vector3 ShiningSize22;
    Vector3 ShiningSize3;
    public UIPanel Star1;
    public UIPanel Star2;
    public UIPanel Star3;

    bool switcher = false;
    /// <summary>
    /// Starts at 0, is clamped to 0.8 on the first frame, and hitting the minimum flips the
    /// direction to rising.
    /// </summary>
    float timer = 0f;

    public new void Start()
    {
        ShiningSize1 = Shining1.transform.localScale;
        ShiningSize2 = Shining2.transform.localScale;
        ShiningSize11 = Shining11.transform.localScale;
        ShiningSize22 = Shining22.transform.localScale;
        ShiningSize3 = Shining3.transform.localScale;
        base.Start();
    }

    public void Display()
    {
        GameManager.Instance.notificationManager.RegisterInQueue(OnScreenIsEmpty);
    }

    public void OnScreenIsEmpty()
    {
        base.Display();
        this.StartSecureCoroutine(AnimateStars());
        ButtonOk.SetValueChangedDelegate(OnButtonOk);

        this.StartSecureCoroutine(PlayBigRewardMusicSequence());
    }

    public IEnumerator AnimateStars()
    {
        yield return new WaitForSeconds(0.5f);
        Star1.BringIn();
        Star1.gameObject.GetComponent<ParticleGenerator>().InstantiateNewParticleCloud();
        yield return new WaitForSeconds(0.3f);
        Star2.BringIn();
        Star2.gameObject.GetComponent<ParticleGenerator>().InstantiateNewParticleCloud();
        yield return new WaitForSeconds(0.3f);
        Star3.BringIn();
        Star3.gameObject.GetComponent<ParticleGenerator>().InstantiateNewParticleCloud();
        yield return new WaitForSeconds(0.3f);
    }

    public void Update()
    {
        if (!isVisible) {
            return;
        }
        float min = 0.8f;
        float max = 1f;
        // Moves 0.25 per second, so one sweep from 0.8 to 1.0 takes 0.8 seconds.
        if (switcher) timer += Time.deltaTime * 0.25f;
        else timer -= Time.deltaTime * 0.25f;
        timer = Mathf.Clamp(timer, min, max);
        if (timer == min || timer == max) switcher = !switcher;

        // Inverse pulse: timer 0.8 gives factor 1.0 and timer 1.0 gives 0.8, so each pair grows
        // while its partner shrinks.
        Shining1.transform.localScale = ShiningSize1 * (min + (max - timer));
        Shining11.transform.localScale = ShiningSize11 * timer;
        Shining2.transform.localScale = ShiningSize2 * (min + (max - timer));
        Shining22.transform.localScale = ShiningSize22 * timer;
        Shining3.transform.localScale = ShiningSize3 * (min + (max - timer));
        // Alpha is half the inverse factor, so it ranges from 0.4 to 0.5.
        Shining3.Color = new Color(1f,1f,1f,(min + (max - timer))*0.5f);
        base.Update();
    }

    public void OnButtonOk(IUIObject button)
    {
        Close();
        // The stars are left at zero scale for the next display.
        Star1.transform.localScale = Vector3.zero;
        Star2.transform.localScale = Vector3.zero;
        Star3.transform.localScale = Vector3.zero;
    }
}
