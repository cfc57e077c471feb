/*
 * UI controller for an optional battle replay recording, driven by hooks named after battle
 * phases. Three flags (recordBattle, recordingStarted and recordingStopped) carry state between
 * these calls. Init and OnLeaveScene reset the flags, and the later hooks return early unless
 * CanRecord holds and the earlier flags are set. Button handlers set flags and swap which buttons
 * show, while the stop and share steps label the share button and log the flag state.
 */
using UnityEngine;

public class ReplayRecording : MonoBehaviour
{
	[SerializeField]
	private UIPanel m_recordButtonsPanel;
	
	[SerializeField]
	private UIButton m_recordBattleButton;
	
	[SerializeField]
	private UIButton m_startRecordingButton;

	[SerializeField]
	private UIButton m_shareReplayButton;
	
	[SerializeField]
	private UIPanel m_reportBattleButton;
	
	[SerializeField]
	private GameObject m_recordingCircle;
	
	private bool recordBattle;
	private bool recordingStarted;
	
	private bool recordingStopped;
	
	void Start()
	{
		// Routes each button's callback to this component.
		m_recordBattleButton.scriptWithMethodToInvoke = this;
		m_startRecordingButton.scriptWithMethodToInvoke = this;
		m_shareReplayButton.scriptWithMethodToInvoke = this;
		
		recordBattle = false;
		recordingStarted = false;
		recordingStopped = false;
	}
	
	public void Init()
	{
		recordBattle = false;
		recordingStarted = false;
		recordingStopped = false;
		
		// Only the record button is turned on here; when recording is not possible the share
		// button is hidden instead, and the other buttons are left as they were.
		if (CanRecord())
		{
			m_recordBattleButton.gameObject.SetActive(true);
		}
		else
		{
			m_shareReplayButton.gameObject.SetActive(false);
		}
	}
	
	public bool WillRecordBattle()
	{
		return recordBattle;
	}
	
	public bool RecordingStarted()
	{
		return recordingStarted;
	}
	
	public bool CanRecord()
	{
		return (GameManager.GetBattleContext().isReplay || GameManager.Instance.CurrentBattleContext.isVisit || GameManager.Instance.CurrentBattleContext.Attacker == null || GameManager.Instance.CurrentBattleContext.Attacker.IsInTutorial()) && false;
	}
	
	void OnRecordBattleButton()
	{
		m_recordBattleButton.gameObject.SetActive(false);
		m_recordingCircle.SetActive(true);
		recordBattle = true;
	}
	
	void OnStartRecordingButton()
	{
		// A battle already marked for recording by the record button is not started again here.
		if (recordBattle) return;
		
		m_startRecordingButton.gameObject.SetActive(false);
		m_recordingCircle.SetActive(true);
		recordBattle = true;
		StartRecording();
	}

	void OnShareBattleButton()
	{
		ShareRecording();
	}
	
	public void OnLeaveScene()
	{
		if (recordingStarted)
		{
			// Restores sound from the saved Sound preference, where a stored 0 turns playSound on.
			int soundOn = PlayerPrefs.GetInt("Sound");
			SoundManager.playSound = (soundOn == 0);
		}
		
		recordBattle = false;
		recordingStarted = false;
		recordingStopped = false;
	}
	
	void StartRecording()
	{
		if (!CanRecord() || RecordingStarted()) return;

		recordingStarted = false;
		
		if (recordingStarted)
		{
			SoundManager.playSound = false;
		}
	}
	
	void StopRecording()
	{	
		if (!WillRecordBattle() || !RecordingStarted()) return;
		
		m_recordingCircle.SetActive(false);
		m_shareReplayButton.enabled = true;
		
		if (!recordingStopped) // error
		{
			// Status code: a leading 1 marks the stop step, followed by one digit per flag; with
			// record and started set but stopped not set, it reads " (1110)".
			string r = " (1"+(!recordBattle ? "0" : "1")+(!recordingStarted ? "0" : "1")+(!recordingStopped ? "0" : "1")+")";
			m_shareReplayButton.transform.GetChild(0).GetComponent<SpriteText>().Text = "{replay_unavailable}";
			m_shareReplayButton.enabled = false;
			GameManager.Instance.SendCustomLog("ReplayKit:ShareRecording() error." + r);
		}
		else
		{
			m_shareReplayButton.transform.GetChild(0).GetComponent<SpriteText>().Text = "{replay_share_replay}";	
			m_shareReplayButton.enabled = true;
		}		
	}
	
	void ShareRecording()
	{
		if (!WillRecordBattle() || !RecordingStarted()) return;
		
		bool cameraAvailable = false;
		if (!cameraAvailable) // error
		{
			// Same code as in StopRecording, with a leading 2 for the share step.
			string r = " (2"+(!recordBattle ? "0" : "1")+(!recordingStarted ? "0" : "1")+(!recordingStopped ? "0" : "1")+")";
			m_shareReplayButton.transform.GetChild(0).GetComponent<SpriteText>().Text = "{replay_unavailable}";
			m_shareReplayButton.enabled = false;
			GameManager.Instance.SendCustomLog("ReplayKit:ShareRecording() error."+r);
		}
		else
		{
			m_shareReplayButton.transform.GetChild(0).GetComponent<SpriteText>().Text = "{replay_share_replay}";
			m_shareReplayButton.enabled = true;
		}		
	}

	public void OnBattleStarted()
	{
		if (!CanRecord()) return;
		
		// A battle marked before the start begins recording immediately; otherwise the pre-battle
		// button gives way to the in-battle start button.
		if (recordBattle)
		{
			StartRecording();
		}
		else
		{
			m_recordBattleButton.gameObject.SetActive(false);
			m_startRecordingButton.gameObject.SetActive(true);
		}
	}
	
	public void OnBattleFinished()
	{
		// Hidden first so it stays off on every early return below.
		m_shareReplayButton.gameObject.SetActive(false);
		
		if (!CanRecord() || !WillRecordBattle() || !RecordingStarted()) return;
		
		if (GameManager.Instance.CurrentBattleContext.isMission)
		{
			// Missions centre the share button horizontally and keep its height and depth; other
			// battles slide in the report panel instead.
			m_shareReplayButton.transform.localPosition = new Vector3(0, m_shareReplayButton.transform.localPosition.y, m_shareReplayButton.transform.localPosition.z);
		}
		else
		{
			m_reportBattleButton.BringIn();
		}
	
		m_shareReplayButton.gameObject.SetActive(true);
		// Shown but disabled until StopRecording sets its label and state.
		m_shareReplayButton.enabled = false;
	}
	
	public void OnSummaryFinished()
	{
		if (!CanRecord() || !WillRecordBattle() || !RecordingStarted())
		{
			m_shareReplayButton.gameObject.SetActive(false);
			return;
		}
		
		StopRecording();
	}
}
