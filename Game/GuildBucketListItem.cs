/*
 * Shows one guild league bucket with its size, league and bucket names and league icon, and passes
 * its id back to the BucketVariant popup when clicked.
 */
using SOLNOZO.Model;
using UnityEngine;

public class GuildBucketListItem : MonoBehaviour
{
	[SerializeField]
	private SpriteText m_size;
	[SerializeField]
	private SpriteText m_leagueName;
	[SerializeField]
	private SpriteText m_bucketName;
	[SerializeField]
	private PackedSprite m_leagueIcon;
	private int m_id;
	private BucketVariant m_popup;

	public void Init(GuildLeagueStats stats, int bucketId, int size, int id, BucketVariant bucketVariant)
	{
		this.m_size.Text = size.ToString();
		this.m_bucketName.Text = stats.GetSubName(bucketId);
		this.m_leagueName.SetText(stats.GetName());
		// League types start at 1, so the icon frame is the type minus one.
		this.m_leagueIcon.SetFrame(0, stats.GetLeagueType() - 1);
		m_id = id;
		m_popup = bucketVariant;
	}

	public void OnButtonClick()
	{
		m_popup.OnBucketChoose(m_id);
	}
}
