/*
 * Drives the gem amount label over a gem tree. DisplayForTree starts a wait for the server, during
 * which FixedUpdate pulses the currency symbol; SetGemValue ends the wait, or after 5 seconds the
 * minimum gem count is used. The ending animation passes the value to the edit UI manager and
 * waits until gemValue reaches zero, which only RemoveGemValue lowers here. It then dismisses the
 * panel, removes the tree's entry and destroys the object. DisplayForEvent skips the wait and
 * shows the value without a plus sign.
 */
using UnityEngine;
using System.Collections;
using SOLNOZO.Model;

public class GemTreeAnimationBehaviour : MonoBehaviour
{
    private float minTransparency = 0.5f;
    private float maxTransparency = 1.0f;
    private float maxWaitingTime = 5.0f;
    public SpriteText gemsAmountLabel;

    private UIPanel panel;

    private int minGems;
    private int gemValue;
    private bool isWaitingForServer;
    private float timer;
    private int treeId;

    private bool onlyGemAnim;

    public void Start()
    {
        // Stays true until SetGemValue or DisplayForEvent runs; for tree displays it drives the
        // pulsing and the timeout.
        this.isWaitingForServer = true;
        this.panel = GetComponent<UIPanel>();
        if (this.panel != null)
        {
            this.panel.BringIn();
        }
    }

    public void DisplayForTree(int minGems, int treeId)
    {
        this.timer = 0;
        this.onlyGemAnim = false;
        this.minGems = minGems;
        this.treeId = treeId;
    }

    public void DisplayForEvent(int gemValue, int treeId)
    {
        this.timer = 0;
        this.gemValue = gemValue;
        this.treeId = treeId;
        this.onlyGemAnim = true;

        this.isWaitingForServer = false;
        this.gemsAmountLabel.Color = Color.white;
        this.gemsAmountLabel.Text = gemValue.ToString() + " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Gems);

        this.StartSecureCoroutine(StartEndingAnimation());
    }

    public void FixedUpdate()
    {
        // Inside FixedUpdate, Time.deltaTime gives the fixed step, so timer counts seconds since
        // the last display call.
        this.timer += Time.deltaTime;

        if (this.onlyGemAnim)
        {
            return;
        }

        if (this.isWaitingForServer)
        {
            this.gemsAmountLabel.Text = WorldStats.GetCurrencyCharacter(ShopStats.Currency.Gems);
            // Alpha is sin(timer * 5) * 0.25 + 0.5, so it swings between 0.25 and 0.75.
            this.gemsAmountLabel.Color = new Color(1, 1, 1, Mathf.Sin(this.timer * 5) * ((maxTransparency - minTransparency) * 0.5f) + minTransparency);
        }

        // After 5 seconds without a server value, the minimum is shown; SetGemValue clears the
        // flag, so this fires only once.
        if ((this.timer > this.maxWaitingTime) && (this.isWaitingForServer == true))
        {
            this.SetGemValue(this.minGems);
        }
    }

    public void SetGemValue(int value)
    {
        this.isWaitingForServer = false;
        this.gemValue = value;
        this.gemsAmountLabel.Text = "+" + this.gemValue.ToString() + " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Gems);
        this.gemsAmountLabel.Color = Color.white;

        this.StartSecureCoroutine(StartEndingAnimation());
    }

    public void RemoveGemValue(int value)
    {
        this.gemValue -= value;

        // Clamped at 0 so the wait loop in StartEndingAnimation can end.
        if (this.gemValue < 0)
        {
            this.gemValue = 0;
        }

        if (this.onlyGemAnim)
        {
            this.gemsAmountLabel.Text = this.gemValue.ToString() + " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Gems);
        }
        else
        {
            this.gemsAmountLabel.Text = "+" + this.gemValue.ToString() + " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Gems);
        }
    }

    public IEnumerator StartEndingAnimation()
    {
        yield return new WaitForSeconds(1);
        this.timer = 0;
        ImportantGameObjectHolder.editUIManager.CollectGemsFromGemTree(this, this.gemValue);
        // Polls every 0.1 s until gemValue reaches zero, adding 0.1 to timer at each step.
        while (this.gemValue > 0)
        {
            this.timer += 0.1f;
            yield return new WaitForSeconds(0.1f);
        }

        if (this.panel != null)
        {
            this.panel.Dismiss();
        }

        yield return new WaitForSeconds(1f);
        ImportantGameObjectHolder.editUIManager.RemoveTreeAnimFormDictionary(this.treeId);
        Destroy(this.gameObject);
    }
}
