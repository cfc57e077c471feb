/*
 * Loading variant of the war page. Each time it is enabled it starts the loading animation and
 * wires the cancel button to the war page's ShowFind; the two overrides only log.
 */
using UnityEngine;

public class LoadingVariant : WarPageVariant
{
	[SerializeField]
	private SpriteLoader m_loadingAnim;

	[SerializeField]
	private UIButton m_cancelButton;

	[SerializeField]
	private WarPage warPage;

	private void OnEnable()
	{
		m_loadingAnim.Load();
		m_cancelButton.scriptWithMethodToInvoke = warPage;
		m_cancelButton.methodToInvoke = "ShowFind";
	}

	public override void OnWarDetails()
	{
		Debug.Log("Nothing should call LoadingVariant.OnWarDetails()");
	}

	public override void OnWarParticipations()
	{
		Debug.Log("Nothing should call LoadingVariant.OnWarParticipation()");
	}
}
