/*
 * Forwards bar updates, enabling and colour changes to an inspector-assigned array of upgrade
 * bars, each chosen by index.
 */
using UnityEngine;

public class TripleUpgradeBarBehaviour : MonoBehaviour
{
	[SerializeField]
	private UpgradeBarBehaviour[] UpgradeBars;

	public void UpdateBar(int index, float current, float upgrade, string text)
	{
		// A null array or an index past its end makes the call do nothing.
		if (this.UpgradeBars == null || this.UpgradeBars.Length <= index)
		{
			return;
		}
		this.UpgradeBars[index].UpdateBar(current, upgrade, text);
	}

	public void EnableAll(bool enabled)
	{
		if (this.UpgradeBars == null)
		{
			return;
		}
		for (int i = 0; i < this.UpgradeBars.Length; i++)
		{
			this.UpgradeBars[i].Enable(enabled);
		}
	}

	public void SetBarColor(int index, Color color)
	{
		if (this.UpgradeBars == null || this.UpgradeBars.Length <= index)
		{
			return;
		}
		this.UpgradeBars[index].SetColor(color);
	}
}
