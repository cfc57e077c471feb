/*
 * Shows a league picker and the guild buckets of the chosen league, built from a server bucket
 * list. Load hides both panels and requests the list. The reply goes to Fill, which builds the
 * league rows once and caches the bucket data keyed by league index plus one. League rows live as
 * children of m_leaguesHolder in reverse order, so SwitchLeague and the hover handler map a league
 * index i to child Count-1-i. Picking a bucket hands its ID, league key and subname index to the
 * SeasonPage on the parent object.
 */
using System;
using System.Collections.Generic;

using SOLNOZO.Model;

using UnityEngine;

public class BucketVariant : MonoBehaviour {
	private const float BUCKET_HEIGHT = 140;

	[SerializeField]
	private GameObject m_loading;

	[SerializeField]
	private Transform m_leaguesHolder;
	[SerializeField]
	private GameObject m_leaguesPrefab;

	[SerializeField]
	private Transform m_bucketsHolder;
	[SerializeField]
	private GameObject m_bucketsPrefab;

	/// <summary>
	/// Pool of bucket rows, reused across league switches, never destroyed here.
	/// </summary>
	private List<GuildBucketListItem> bucketsList = new List<GuildBucketListItem>();
	/// <summary>
	/// Keyed by league index plus one; set by Fill and read by ShowBucketsForLeague and
	/// OnBucketChoose.
	/// </summary>
	private Dictionary<int, List<GuildDataRequest.GuildBucketData>> cachedBuckets;
	/// <summary>
	/// Index of the highlighted league, or -1 when none is chosen.
	/// </summary>
	private int m_chosen = -1;
	private bool m_initializedElements = false;

	/// <summary>
	/// Both panels stay hidden until a successful reply reaches Fill.
	/// </summary>
	public void Load() {
		m_loading.SetActive(true);
		GameManager.Instance.GetNetworkManager().GetGuildBucketList(OnBucketDataRequestComplete);
		m_leaguesHolder.gameObject.SetActive(false);
		m_bucketsHolder.gameObject.SetActive(false);
	}

	/// <summary>
	/// Rows are created from the last league to the first, so the last league sits at y = 0 and
	/// each earlier one 90 units lower. With 3 leagues, i = 2 becomes child 0 at y = 0 and gets 2nd
	/// argument 1, and i = 0 becomes child 2 at y = -180 and gets 3.
	/// </summary>
	private void Init() {
		List<GuildLeagueStats> leagues = WorldStats.GetInstance().GetGuildLeagueStats();

		float u = 0;
		for(int i = leagues.Count - 1; i >= 0; --i) {
			GuildLeaguesListItemBehaviour item = (Instantiate(m_leaguesPrefab) as GameObject).GetComponent<GuildLeaguesListItemBehaviour>();
			item.transform.parent = m_leaguesHolder;
			item.transform.localPosition = new Vector3(0, u, 0);
			item.transform.localScale = new Vector3(1, 1, 1);
			item.Init(leagues[i], leagues.Count - i);

			UIButton button = item.GetComponent<UIButton>();
			button.AddInputDelegate(InputEvent);
			// The league index travels in the button data to OnLeagueChoose and InputEvent.
			button.Data = i;
			button.SetValueChangedDelegate(OnLeagueChoose);

			u -= 90;
		}
	}

	private void OnBucketDataRequestComplete(GuildDataRequest req) {
		if(req.Result == Request.ResultType.Success && req.Method == "gls") {
			Fill(req.guildBucketData);
		} else {
			m_loading.SetActive(false);
		}
	}

	private void Fill(Dictionary<int, List<GuildDataRequest.GuildBucketData>> guildBuckets) {
		// The guard keeps repeated Load calls from adding a second set of league rows.
		if(!m_initializedElements) {
			m_initializedElements = true;
			Init();
		}

		m_loading.SetActive(false);
		m_leaguesHolder.gameObject.SetActive(true);
		m_bucketsHolder.gameObject.SetActive(true);
		cachedBuckets = guildBuckets;
		// Resets the selection, so no league is highlighted and all bucket rows are hidden.
		SwitchLeague(-1);
	}

	private void ShowBucketsForLeague(int leagueId) {
		if(cachedBuckets == null) return;

		int i = 0;
		if(cachedBuckets.ContainsKey(leagueId + 1)) {
			List<GuildDataRequest.GuildBucketData> b = cachedBuckets[leagueId + 1];
			if(b == null) return;

			GuildLeagueStats league = WorldStats.GetInstance().GetGuildLeagueStats()[leagueId];

			GameObject bucketObj;
			for(i = 0; i < b.Count; ++i) {
				// Rows are only added when the pool is too short. With 5 pooled rows and 3
				// buckets, rows 0 to 2 are refilled and the trailing loop hides rows 3 and 4.
				if(bucketsList.Count <= i) {
					bucketObj = (GameObject) Instantiate(m_bucketsPrefab);
					bucketObj.transform.parent = m_bucketsHolder.transform;
					bucketObj.transform.localPosition = new Vector3(0, -BUCKET_HEIGHT * i, 0);
					bucketObj.transform.localScale = new Vector3(1, 1, 1);

					bucketsList.Add(bucketObj.GetComponent<GuildBucketListItem>());
				}

				GuildDataRequest.GuildBucketData bb = b[i];
				GuildBucketListItem item = bucketsList[i];
				item.gameObject.SetActive(true);
				item.Init(league, bb.SubnameIndex, bb.Size, i, this);
			}
		}

		// If the league key is missing, i is still 0 here, so every pooled row is hidden.
		for(; i < bucketsList.Count; ++i) bucketsList[i].gameObject.SetActive(false);
	}

	/// <summary>
	/// Passing -1 clears the selection: the old row is lightened and nothing is darkened.
	/// </summary>
	private void SwitchLeague(int leagueId) {
		int span = WorldStats.GetInstance().GetGuildLeagueStats().Count;
		int u = span - 1 - m_chosen;
		if(m_chosen >= 0) m_leaguesHolder.GetChild(u).GetComponent<GuildLeaguesListItemBehaviour>().MakeLighter();

		m_chosen = leagueId;
		ShowBucketsForLeague(leagueId);
		
		u = span - 1 - m_chosen;
		if(m_chosen >= 0) m_leaguesHolder.GetChild(u).GetComponent<GuildLeaguesListItemBehaviour>().MakeDarker();
	}

	private void InputEvent(ref POINTER_INFO ptr) {
		// The chosen league ignores hover so its dark highlight is not undone by MOVE_OFF.
		if((int) ((IEZDragDrop) ptr.targetObj).Data == m_chosen) return;

		if(ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE) {
			ptr.targetObj.gameObject.GetComponent<GuildLeaguesListItemBehaviour>().MakeDarker();
		} else if(ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF) {
			ptr.targetObj.gameObject.GetComponent<GuildLeaguesListItemBehaviour>().MakeLighter();
		}
	}

	private void OnLeagueChoose(IUIObject obj) {
		SwitchLeague((int) ((IEZDragDrop) obj).Data);
	}

	public void OnBucketChoose(int bucketId) {
		// Requires a chosen league, since m_chosen + 1 is the cache key; bucketId is the row index
		// passed to GuildBucketListItem.Init.
		GuildDataRequest.GuildBucketData bucket = cachedBuckets[m_chosen + 1][bucketId];
		transform.parent.GetComponent<SeasonPage>().Load((short) bucket.ID, (short) (m_chosen + 1), (short) bucket.SubnameIndex);
	}

	/// <summary>
	/// Detaches the hover handler from every league button added in Init.
	/// </summary>
	private void OnDestroy() {
		foreach(Transform child in m_leaguesHolder)
			child.GetComponent<UIButton>().RemoveInputDelegate(InputEvent);
	}
}
