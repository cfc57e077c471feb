/*
 * Drives a two-layer bar that shows a current value, an upgraded value and a text label. Enable
 * shows or hides all four parts together, and SetColor tints only the current bar.
 */
using UnityEngine;

public class UpgradeBarBehaviour : MonoBehaviour
{
    [SerializeField]
    private GameObject      Background;

    [SerializeField]
    private UIProgressBar   CurrentBar;

    [SerializeField]
    private UIProgressBar   UpgradeBar;

    [SerializeField]
    private SpriteText      Label;

    public void UpdateBar(float current, float upgrade, string text)
    {
        CurrentBar.Value = current;
        UpgradeBar.Value = upgrade;
        Label.Text = text;
    }

    public void Enable(bool enabled)
    {
        Background.SetActive(enabled);
        CurrentBar.Hide(!enabled);
        UpgradeBar.Hide(!enabled);
        Label.Hide(!enabled);
    }

    public void SetColor(Color c)
    {
	    CurrentBar.SetColor(c);
    }

}
