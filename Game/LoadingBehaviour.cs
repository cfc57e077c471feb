/*
 * Runs the startup screen: Start finds the labels and popups, unloads any loaded bundles, and then
 * either starts LoadMainSceneCoroutine or shows the last error. The coroutine fetches a gateway
 * address list, waits for server info, downloads the bundle-info JSON with retries, downloads each
 * listed asset bundle (skipping those matching a recently saved list), saves the new list and
 * hands over to authentication. Until StartLoadingProc sets startLoadingProcedure, Update draws
 * download progress from m_state and the m_progress fields. After that, Update only handles the
 * Escape quit prompt and FixedUpdate drives the lock, login, merge and loading messages. Failures
 * are counted in m_numOfErrors, and more than five ends the launch with a reconnect popup.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using SOLNOZO.Model;

public class LoadingBehaviour : MonoBehaviour
{

    public const string BUNDLE_ROOT_URL = "http://build.office.example/~builder/";

	public const string LAST_ASSET_UPDATE_PREFIX = "LastAssetsUpdate";
	public const string BUNDLE_INFO_PREFIX = "BundleInfo";
	/// <summary>
	/// Set only while a bundle download is being awaited, so UpdateLauncher can read its live
	/// progress; null otherwise.
	/// </summary>
	private WWW m_activeBundleWWW;
	
	/// <summary>
	/// Progress of the current bundle, from 0 to 1. UpdateLauncher combines it with m_progressMin
	/// (the index of the current bundle) and m_progressMax (the bundle count): with 4 bundles and
	/// the third at 0.5, that gives (2 + 0.5) / 4 = 62.5%.
	/// </summary>
	private float m_progress = 0.0f;
	private float m_progressMin;
	private float m_progressMax = 1.0f;
	/// <summary>
	/// Chooses between the "Updating" and "CheckingForUpdate" labels. CheckOldBundles clears it
	/// when a saved list is reused, and DownloadBundles sets it again whenever a bundle is actually
	/// fetched.
	/// </summary>
	private bool m_updating = true;
	
	/// <summary>
	/// Failures since the last successful download. Every success resets it to 0, and MaxErrors
	/// treats any value above 5 as final.
	/// </summary>
	private int m_numOfErrors = 0;
	
	private enum LauncherState
	{
		DownloadingBundleInfo = 0,
		Updating,
		Starting,
		Error
	}
	
	/// <summary>
	/// Only the Updating state changes what UpdateLauncher draws.
	/// </summary>
	private LauncherState m_state;
	
	/// <summary>
	/// Both values form the bundle-info file name in GetBundleInfoAdress and appear on the version
	/// label.
	/// </summary>
	private string platform = "Android";
    private string textureCompression = "ATC";
	
	private string bundleInfoJson = string.Empty;
	/// <summary>
	/// Bundle list reused from PlayerPrefs by CheckOldBundles. It stays null when nothing recent
	/// was saved, which makes every bundle download.
	/// </summary>
	private List<BundleInfo> oldBundles;
	
	private string errorMessageToShow = string.Empty;
	
	/// <summary>
	/// Set only by MaxErrors and never cleared in this class, so one final failure stops the rest
	/// of the coroutine.
	/// </summary>
	private bool error = false;
    private bool locked = false;
    private bool chooseAuthentication = false;
    private bool chooseAccountToMerge = false;
	private AuthenticationChoicePopupBehaviour authenticationPopup;
	private MergeAccountsChoicePanelBehaviour mergeAccountPopup;
	private bool loading = true;
	private bool supportedDevice = true;
	/// <summary>
	/// Switches Update from the launcher progress display to the quit prompt, and lets FixedUpdate
	/// run at all.
	/// </summary>
	private bool startLoadingProcedure = false;
	
	public static bool autoLogin = false;

    /// <summary>
    /// Gateway addresses parsed by LoadUrlsFromString; urlsOffset rotates which one index 0 maps
    /// to.
    /// </summary>
    private List<string> deserialisedUrls;
    private int urlsOffset;
    private SpriteText previousError;
    private SpriteText loadingLabel;
    private SpriteText versionText;

	private int frame = 0;
	
	private float tipTimer;
	
	/// <summary>
	/// Called once the bundles are ready, just before GameManager.StartAuthProcess.
	/// </summary>
	private void StartLoadingProc(){
		startLoadingProcedure = true;
		ApplicationPauseHandler.Initialize();
	}

    /// <summary>
    /// The branches below are exclusive and checked in priority order: lock, auto login,
    /// authentication choice, account merge, then loading progress. The authentication and merge
    /// flags are consumed after one tick.
    /// </summary>
    void FixedUpdate()
	{
        if (!startLoadingProcedure) {
            return;
        }
		if (!supportedDevice)
		{
			return;
		}
		if (locked)
		{
			DisplayInfoMessage("{loading_under_attack}", false);
            // Converts the remaining milliseconds to whole seconds by truncation, so 90500 ms
            // shows as 90 seconds.
            int timeToEnd = (int)(((GameManager.GetLockExpirationTimeInMiliseconds() - GameManager.GetTimeNowInMiliseconds()) / 1000));
            loadingLabel.Text = WorldStats.ConvertSecondsToString(timeToEnd);
		}
        else if (autoLogin && GameManager.IsServerInfoAvailable) {
            autoLogin = false;
            HidePanels();
            GameManager.Instance.LoginRetry();
		}
		else if (chooseAuthentication)
		{
            if (authenticationPopup != null) {
                if (Device.IsCurrentDeviceSupported()) {
					GameManager.Instance.SocialPlatformsManager.Login();
				} else {
					// Clearing supportedDevice makes every later FixedUpdate return at once,
					// freezing the screen on the unsupported-device alert.
					supportedDevice = false;
					previousError.Text = string.Empty;
					loadingLabel.Text = "{loading_unsupported_device}";
					string title = LanguageDictionary.Instance.ConvertText("{loading_unsupported_device}");
					string text = LanguageDictionary.Instance.ConvertText("{loading_unsupported_device_message}");
					string button1 = LanguageDictionary.Instance.ConvertText("{loading_unsupported_device_button}");
					SystemAlertPopup.Show(title, text, button1, null);
				}
			}
			chooseAuthentication = false;
		}
		else if (chooseAccountToMerge)
		{
			if (mergeAccountPopup != null) {
				mergeAccountPopup.StartVerification();
			}
			chooseAccountToMerge = false;
		}
		else if(loading)
		{
			frame++;
			// The popup opens only when the panel exists and is hidden, so it is not reopened on
			// every tick while the connection stays down.
			if(GameManager.Instance.internetConnectionMonitor.Available == InternetConnectionMonitor.Availability.NotConnected && GameObject.Find("Message Panel") != null && !GameObject.Find("Message Panel").GetComponent<MessagePopupBehaviour>().isVisible)
			{
				string title = LanguageDictionary.Instance.ConvertText("{loading_connection_lost}");
				string text = LanguageDictionary.Instance.ConvertText("{loading_connection_lost_message}");
				string button1 = LanguageDictionary.Instance.ConvertText("{loading_connection_lost_button}");
				MessagePopupBehaviour.DisplayMessage(title, text, button1, RestartGameClicked);
			}
			// Level 1 is still streaming, so the label shows how much of it has downloaded.
			if(!Application.CanStreamedLevelBeLoaded(1))
			{
				int progress = (int)(Application.GetStreamProgressForLevel(1)*100f);
			 	loadingLabel.SetText("{loading_downloading}", "$d", progress.ToString());
                UpdateGameTip();
			}
			else
			{
				if(GameManager.Instance.currentLoadingOperation != null)
				{
					int progress = (int)(GameManager.Instance.currentLoadingOperation.progress * 100f);
					// Any operation progress of 85% or more is shown as 100%.
					if(progress >= 85)
					{
						progress = 100;
					}
					loadingLabel.SetText("{loading_brewing}", "$d", progress.ToString());
                    UpdateGameTip();
                }
				else
				{
					loadingLabel.Text = "{loading_connecting}";
				}
			}
		}
    }

    /// <summary>
    /// tipTimer only counts down while this is being called, so tips change every 7 seconds of
    /// loading ticks. It starts at 0, so the first call shows a tip at once.
    /// </summary>
    private void UpdateGameTip() {
        if (tipTimer <= 0.0f) {
            DisplayInfoMessage(GameTip.GetNext(), true);
            tipTimer = 7.0f;
        }
        else {
            tipTimer -= Time.fixedDeltaTime;
        }
    }

	void Update () 
	{
		if(startLoadingProcedure){
			UpdateLoading();
		}else{
			UpdateLauncher();
		}
	}

	/// <summary>
	/// The quit prompt opens only while the authentication panel is hidden; button index 0 ("yes")
	/// quits the application.
	/// </summary>
	private static void UpdateLoading(){
		if (!GameObject.Find("Authentication Choice Panel").GetComponent<AuthenticationChoicePopupBehaviour>().isVisible && Input.GetKeyDown(KeyCode.Escape)) {
			var title = LanguageDictionary.Instance.ConvertText("{loading_quit}");
			var text = LanguageDictionary.Instance.ConvertText("{loading_quit_message}");
			var button1 = LanguageDictionary.Instance.ConvertText("{yes}");
			var button2 = LanguageDictionary.Instance.ConvertText("{no}");
			SystemAlertPopup.Show(title, text, new string[] { button1, button2 }, buttonIndex =>
				{
					if (buttonIndex == 0){
						Application.Quit();
					}
				});
		}
	}

    public void DisplayLock()
    {
        locked = true;
    }
	
	public void RemoveLock(){
		locked = false;
		// Clears the countdown text that FixedUpdate wrote while locked.
		loadingLabel.Text = string.Empty;
		previousError.Text = string.Empty;
	}
	
	/// <summary>
	/// Uses the larger character size, the same one DisplayInfoMessage uses for short messages, and
	/// blanks the loading label so only the error is shown.
	/// </summary>
	public void DisplayPreviousError(string message){
		if(previousError != null){
		    previousError.SetCharacterSize(45.5f);
		    previousError.Text = message;
        }
		loadingLabel.Text = string.Empty;
    }
	
	public void DisplayInfoMessage(string message, bool isLong){
		if(previousError != null){
		    previousError.SetCharacterSize(isLong ? 30.0f : 45.5f);
		    previousError.Text = message;
		}
	}
	
	public void StopLoading()
	{
		loading = false;
	}
	
	public void StartLoading(){
		previousError.Text = string.Empty;
		loading = true;
	}
	
	/// <summary>
	/// Returns false, leaving BaseUrl as it was, when no list exists or id is not below its count.
	/// Otherwise the index is rotated: with 3 URLs and urlsOffset 2, id 0 picks entry 2 and id 1
	/// picks entry 0.
	/// </summary>
	public bool UpdateBaseUrlFromList(int id)
	{
		if (deserialisedUrls != null && deserialisedUrls.Count > id) {
			// random with an offset of 1, offset = random(0,(count - 1)), %count
			int updatedId = (id + urlsOffset) % deserialisedUrls.Count;
			GameManager.BaseUrl = deserialisedUrls[updatedId];
            GameManager.InitialBaseUrl = deserialisedUrls[updatedId]; //used to restore the base url after an announcement to GameManager.InitialBaseUrl one.
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Entries are separated by '#', trimmed, and blank ones are dropped. The integer Random.Range
	/// excludes its upper bound, so the offset falls in 0 to count - 1.
	/// </summary>
	private void LoadUrlsFromString (string serialized)
	{
		char[] delimiter = new[] { '#' };
		var deserialisedString = serialized.Split (delimiter, StringSplitOptions.RemoveEmptyEntries);
		deserialisedUrls = new List<string>();
		foreach (string element in deserialisedString) {
			string trimmedElement = element.Trim ();
			if (!string.IsNullOrEmpty (trimmedElement)) {
				deserialisedUrls.Add (trimmedElement);
			}
		}
		urlsOffset = UnityEngine.Random.Range (0, deserialisedUrls.Count);
	}
	
	public void PromptForAuthenticationMethod() {
	    locked = false;
		chooseAuthentication = true;
	}
	
	public void PromptForAccountToMerge(int facebookUserId, int deviceUserId) {
		chooseAccountToMerge = true;
		chooseAuthentication = false;
		mergeAccountPopup.facebookUserId = facebookUserId;
		mergeAccountPopup.deviceUserId = deviceUserId;
	}
	
	public void HidePanels(){
		chooseAuthentication = false;
		chooseAccountToMerge = false;
		mergeAccountPopup.Close();
		authenticationPopup.Close();
	}
    
	private void RestartGameClicked(IUIObject obj)
	{
		MessagePopupBehaviour.Dismiss();
		GameManager.RestartGame();
	}
	
	void Start()
	{
		int instanceId = GameManager.Instance.GetInstanceID();
		authenticationPopup = GameObject.Find("Authentication Choice Panel").GetComponent<AuthenticationChoicePopupBehaviour>();
		mergeAccountPopup = GameObject.Find("MergeAccountsChoicePanel").GetComponent<MergeAccountsChoicePanelBehaviour>();
		
		GameObject previousErrorLabel = GameObject.Find("PreviousErrorLabel");
		if(previousErrorLabel) {
			previousError = previousErrorLabel.GetComponent<SpriteText>();
		}
		GameObject loadLabel = GameObject.Find("LoadingLabel");
		if(loadLabel) {
			loadingLabel = loadLabel.GetComponent<SpriteText>();
		}
		GameObject versionLabel = GameObject.Find("VersionLabel");
		if ((versionLabel != null) && (versionLabel.GetComponent<SpriteText>() != null)) {
			versionText = versionLabel.GetComponent<SpriteText>();
		}
		
		Caching.expirationDelay = 604800;	//60sx60mx24hx7 = 7 days
		
		if(versionText != null){
			// A platform value of "iPhone" is shown as "iOS" on the label.
			versionText.SetText(string.Format("{0} - {1} {2}", SOLNOZO.Model.WorldStats.GetInstance().GetVersion(), platform == "iPhone" ? "iOS" : platform, textureCompression));
		}
		
		if(GameManager.Instance.resourceManager != null) {
			GameManager.Instance.resourceManager.CleanUp();
		}
		
        // Loaded bundles are unloaded before the launcher downloads them again.
        WorldStats.GetInstance().UnloadBundles();
		//check if force restart
		GameManager.CheckGameRestart();
		// The launch starts only with no recorded error. In maintenance, lastError is reformatted
		// to include the time until maintenance ends.
		if (!GameManager.isQuitting && string.IsNullOrEmpty (GameManager.lastError)) {
			MonoBehaviorExt.StartSecureCoroutine(this, LoadMainSceneCoroutine(), null);
		} else {
			if(!GameManager.isMaintenance){
				DisplayPreviousError(GameManager.lastError);
			}else{
				DisplayPreviousError(CalculateMaintenenceEnd(GameManager.lastError));
			}
		}
	}
	
	/// <summary>
	/// Uses the non-CDN version folder under BaseUrl, so the gateway address must already be
	/// applied. The ticks query makes each URL unique, so a cached copy of the list is not served.
	/// </summary>
	public string GetBundleInfoAdress()
	{
		string url = GetVersionFolder(false) + WorldStats.GetInstance().GetBundleVersion() + "/";
		url += "BundlesInfo_" + platform;
		
		if (!string.IsNullOrEmpty(this.textureCompression))
		{
			url += "_" + this.textureCompression;
		}
		
		url += ".txt?m=" + System.DateTime.UtcNow.Ticks.ToString();

		return url;
	}
	
	public string GetGatewayInfoAdress()
	{
		return GameManager.GetCDNUrl() + "loader/gameadress.txt?m=" + System.DateTime.UtcNow.Ticks.ToString();
	}
	
	/// <summary>
	/// With the CDN the folder is the CDN root plus "versions/"; without it, it is BaseUrl plus
	/// "static/versions/".
	/// </summary>
	public string GetVersionFolder(bool allowCdn = true)
	{
		return (allowCdn ? GameManager.GetCDNUrl() : GameManager.BaseUrl + "static/") + "versions/";
	}

	private IEnumerator LoadMainSceneCoroutine ()
	{
		string gatewayInfoURL = GetGatewayInfoAdress();
		// The gateway list has to be applied first, because it sets BaseUrl, which both
		// GetServerInfo and GetBundleInfoAdress depend on.
		yield return MonoBehaviorExt.StartSecureCoroutine(this, DownloadNewGatewayData (gatewayInfoURL), null);
		GameManager.Instance.GetServerInfo(null, string.Empty);
		
		while(GameManager.IsServerInfoAvailable == false){
			yield return null;
		}
		
		if(!string.IsNullOrEmpty(GameManager.lastError)){
			yield break;
		}
		
		string bundleInfoURL = GetBundleInfoAdress();

		m_progress = 0.0f;
		m_progressMax = 1.0f;
		m_progressMin = 0.0f;
		
		m_state = LauncherState.DownloadingBundleInfo;
		loadingLabel.SetText("{Launcher_CheckingForUpdate}...");
		
		error = false;
		bool DownloadingFile = true;
		// Retries the info download until a success resets the error count to 0 or the count
		// passes 5; the sixth consecutive failure ends the loop.
		while(DownloadingFile)
		{
			yield return MonoBehaviorExt.StartSecureCoroutine(this, DownloadAssetBundlesData(bundleInfoURL), null);
			if(m_numOfErrors == 0 || MaxErrors())
			{
				DownloadingFile = false;
			}
		}
		
		// Reuse of the saved list is considered only if the info file arrived, so a failed launch
		// leaves oldBundles untouched.
		if(!error){
			CheckOldBundles();
		}
		
		if (!string.IsNullOrEmpty(bundleInfoJson) && !error)
		{
			m_state = LauncherState.Updating;
			List<BundleInfo> bundlesInfo = BundleInfo.DeserializeBundelInfos(bundleInfoJson);
			if (bundlesInfo != null)
			{
				yield return MonoBehaviorExt.StartSecureCoroutine(this, DownloadBundles(bundlesInfo), null);
			}
			else
			{
				LogError("Error Reading AssetsBundle JSON", "{ErrorReadingAssetsBundleJSON}");
			}
		}
		else
		{
			LogError("Error downloading AssetsBundle JSON", "{ErrorDownloadingAssetsBundleInfo}");
		}
		
		
		if (error)
		{
			ShowReconnect();
			yield break;
		}
			
		// The new list and timestamp are saved only after every bundle loaded, so an interrupted
		// launch never marks partial bundles as current.
		SaveAndSetAssetBundeInfo();
		
		m_state = LauncherState.Starting;
		StartLoadingProc();
		GameManager.Instance.StartAuthProcess();
	}
	
	private void SaveAndSetAssetBundeInfo(){
		// The timestamp is stored in seconds, matching the comparison in CheckOldBundles.
		PlayerPrefs.SetString(LAST_ASSET_UPDATE_PREFIX, WorldStats.MillisecondsToSeconds(DateTime.Now.GetTotalMiliseconds()).ToString());		
		PlayerPrefs.SetString(BUNDLE_INFO_PREFIX, bundleInfoJson);		
		PlayerPrefs.Save();
		WorldStats.InitBundleInfo();
	}
	
	private void CheckOldBundles(){
		long lastUpdate = 0;
		if(PlayerPrefs.HasKey(LAST_ASSET_UPDATE_PREFIX))			
		{			
			long.TryParse(PlayerPrefs.GetString(LAST_ASSET_UPDATE_PREFIX), out lastUpdate);		
		}		
		
		// Reuses the saved list only if it was saved less than 600000 seconds ago. A missing or
		// unparsable timestamp stays 0, so every bundle downloads.
		if(lastUpdate != 0 && WorldStats.MillisecondsToSeconds(DateTime.Now.GetTotalMiliseconds()) - lastUpdate < 600000)
		{			
			oldBundles = BundleInfo.DeserializeBundelInfos(PlayerPrefs.GetString(BUNDLE_INFO_PREFIX));		
		}		
		
		if(oldBundles != null && oldBundles.Count > 0){
			m_updating = false;
		}
	}
	
	private IEnumerator DownloadAssetBundlesData(string bundleInfoURL)
	{
		WWW bundleInfoWWW = new WWW(bundleInfoURL);
		
		yield return bundleInfoWWW;
		
		// A failure only raises the error count; a success resets it and keeps the downloaded text
		// for parsing.
		if (!string.IsNullOrEmpty(bundleInfoWWW.error))
		{
			LogError(bundleInfoURL + " | " + bundleInfoWWW.error, "{ErrorDownloadingAssetsBundleInfo}");
		}
		else
		{
			m_numOfErrors = 0;
			bundleInfoJson = bundleInfoWWW.text;
		}
		
		bundleInfoWWW.Dispose();
	}
	
	private IEnumerator DownloadNewGatewayData(string gatewayAdressURL)
	{
		WWW gatewayAdressWWW = new WWW(gatewayAdressURL);
		
		yield return gatewayAdressWWW;
		
		// A failed fetch goes through LogError and counts toward the same limit as the bundle
		// downloads; a success leaves the counter as it is.
		if (!string.IsNullOrEmpty(gatewayAdressWWW.error))
		{
			LogError(gatewayAdressURL + " | " + gatewayAdressWWW.error, "Error while retrieving address");
		}
		else
		{
			string newUrl = gatewayAdressWWW.text.Trim();
			//no errors, the http request was done correctly
			if (!string.IsNullOrEmpty(newUrl))
            {
				LoadUrlsFromString (newUrl);
				UpdateBaseUrlFromList(0);
            }
		}
		
		gatewayAdressWWW.Dispose();
	}
	
	private IEnumerator DownloadAssetBundles(BundleInfo bundlesInfo)
	{
		// Loads from Unity's cache when this URL and version are already stored; otherwise it
		// downloads.
		WWW bundleWWW = WWW.LoadFromCacheOrDownload(GetVersionFolder(true) + bundlesInfo.Url, bundlesInfo.Version);
			
		m_activeBundleWWW = bundleWWW;
			
		yield return bundleWWW;
			
		m_activeBundleWWW = null;
			
		if (!string.IsNullOrEmpty(bundleWWW.error))
		{
			LogError((GetVersionFolder(true) + "/" + bundlesInfo.Url + " | " + bundleWWW.error), "{ErrorDownloadingAssetsBundle}");
		}
		else
		{
			m_numOfErrors = 0;

            if (bundlesInfo.Name == ((int) BundleNames.DataBundle).ToString(CultureInfo.InvariantCulture)) {
				WorldStats.dataBundle = bundleWWW.assetBundle;
				if(!WorldStats.GetInstance().ReadDataFromAssetBundle()){
					// Setting the count to 10 means the LogError call below raises it to 11, past
					// the limit of 5, so a data bundle that cannot be read ends the launch without
					// retries.
					m_numOfErrors = 10;
					LogError("Error reading Data Bundle", "{ErrorDownloadingAssetsBundle}");
				}
            } else if (bundlesInfo.Name == ((int)BundleNames.MapBundle).ToString(CultureInfo.InvariantCulture)) {
				WorldStats.mapBundle = bundleWWW.assetBundle;
			}else{
				// Bundles other than data and map are unloaded right away; they are downloaded
				// here only so they are stored in the cache.
				bundleWWW.assetBundle.Unload(true);
			}
		}
		bundleWWW.Dispose();
		
		bundleWWW = null;
	}

	private IEnumerator DownloadBundles(List<BundleInfo> bundlesInfo)
	{
		if(bundlesInfo.Count > 0){
			// With an empty list m_progressMax stays at 1, which avoids a division by zero in
			// UpdateLauncher.
			m_progressMax = bundlesInfo.Count;
		}
		
		EventsManager.Instance.LogAssetBundleProgress(0, bundlesInfo.Count);
		
		for (int i = 0; i < bundlesInfo.Count; i++)
		{
			m_progressMin = i;
			
			//check if need to download
			if(CheckBundleToDownload(bundlesInfo, i) && !MaxErrors())
			{
				m_updating = true;
				yield return MonoBehaviorExt.StartSecureCoroutine(this, DownloadAssetBundles(bundlesInfo[i]), null);
			}
			
			if(m_numOfErrors == 0) {
				// Marks the cached copy as recently used, so the 7-day expiration set in Start
				// does not remove it.
				Caching.MarkAsUsed(GetVersionFolder(true) + bundlesInfo[i].Url, bundlesInfo[i].Version);
				EventsManager.Instance.LogAssetBundleProgress(i+1, bundlesInfo.Count);
			}

			// we failed to load a bundle
			if (m_numOfErrors > 0 && !error) {
				// Retries the same index after a failure that is below the limit; once error is
				// set, the loop moves on and the caller shows the reconnect popup.
				i--;
			}
		}
	}

	/// <summary>
	/// Compares the new and saved lists by position, not by name. The data bundle is always
	/// fetched, since it is read again into WorldStats, and any index beyond the saved list counts
	/// as new.
	/// </summary>
	private bool CheckBundleToDownload(List<BundleInfo> bundlesInfo, int i){
		if(oldBundles == null){
			return true;
		}
		if(oldBundles.Count <= i){
			return true;
		}
		if(oldBundles.Count > i){
			if(bundlesInfo[i].IsDataBundle() || !bundlesInfo[i].IsEqual(oldBundles[i])){
				return true;
			}
		}
		
		return false;
	}

    /// <summary>
    /// Keeps only the entries named after the data and map bundles and drops the rest.
    /// </summary>
    private static List<BundleInfo> SetBundlesForWeb(List<BundleInfo> bundlesInfo) {
        List<BundleInfo> tmp = new List<BundleInfo>();
        foreach (BundleInfo bundleInfo in bundlesInfo) {
            if (bundleInfo.Name == ((int)BundleNames.DataBundle).ToString(CultureInfo.InvariantCulture) ||
                bundleInfo.Name == ((int)BundleNames.MapBundle).ToString(CultureInfo.InvariantCulture))
                tmp.Add(bundleInfo);
        }
        bundlesInfo = tmp;
        return bundlesInfo;
    }

	/// <summary>
	/// Below the limit a failure is only counted and nothing is shown. Only past the limit does it
	/// log, show errorText and switch to the Error state.
	/// </summary>
	private void LogError(string errorMessage, string errorText)
	{
		m_numOfErrors++;
		
		if(MaxErrors())
		{
			errorMessageToShow = errorText;
			Debug.LogError("LOADERTAG" + errorMessage);
			loadingLabel.SetText(string.Empty);
			previousError.gameObject.SetActive(true);
			previousError.SetText(errorText);
			m_state = LauncherState.Error;
		}
	}
	
	public void ShowReconnect(){
        var title = "{NativeNotifications_Problem_Occured}";
		string text = errorMessageToShow;
        var button1 = "{NativeNotifications_Reconnect}";
		SystemAlertPopup.Show(title, text, button1, buttonIndex =>
			{
				if (buttonIndex == 0){
					// Reloading level 0 runs this launcher again from Start.
					Application.LoadLevelAsync(0);
				}
			});		
	}
	
	private void UpdateLauncher()
	{
		switch (m_state)
		{
            case LauncherState.Updating:
                {
                    if (m_activeBundleWWW != null)
                    {
                        m_progress = m_activeBundleWWW.progress;
                    }

                    float curentProgress = (m_progressMin + m_progress) / m_progressMax;
                    string percentString = (curentProgress * 100).ToString("0.00") + "%";

                    if (loadingLabel != null)
                    {
                        // "Updating" is shown only while progress is strictly between 0 and 100%
                        // and some bundle really needs downloading.
                        if (curentProgress > 0.0f && curentProgress < 1.0f && m_updating)
                        {
                            loadingLabel.SetText("{Launcher_Updating}...\n" + percentString);
                        }
                        else
                        {
                            loadingLabel.SetText("{Launcher_CheckingForUpdate}...\n" + percentString);
                        }
                    }
                }
                break;
		}
	}
	
	public void StopLoadingAndShowError() {
		StopLoading();
		if(!GameManager.isMaintenance){
			DisplayPreviousError(GameManager.lastError);
		}else{
			DisplayPreviousError(CalculateMaintenenceEnd(GameManager.lastError));
		}
	}
	
	/// <summary>
	/// Only the text before the first '#' is shown; the part after it just has to be non-empty. The
	/// remaining time comes from GameManager.timetoEndMaintenance: with 3600 seconds left, the
	/// first part is followed by a space and that duration in days, hours and minutes. If there is
	/// no second part or the time has passed, a generic maintenance key is returned.
	/// </summary>
	public static string CalculateMaintenenceEnd(string maintenanceText)
	{
		string[] splittedMaintenanceText = maintenanceText.Split(new char[] {'#'});
		string timeStr = string.Empty;
		if(splittedMaintenanceText.Length > 1 && !string.IsNullOrEmpty(splittedMaintenanceText[1])){
			int secondsToEnd = (int)((GameManager.timetoEndMaintenance.GetTotalMiliseconds() - WorldStats.ParseDateTime(null).GetTotalMiliseconds()) / 1000);
			if(secondsToEnd > 0){
				timeStr = WorldStats.ConvertSecondsToStringDHM(secondsToEnd);
				return splittedMaintenanceText[0] + " " + timeStr;
			}else{
				return "{maintenance_message_0}";
			}
		}else{
			return "{maintenance_message_0}";
		}
	}
	
	/// <summary>
	/// As a side effect this sets the sticky error flag, and the sixth failure is the first to
	/// exceed the limit.
	/// </summary>
	private bool MaxErrors()
	{
		if(m_numOfErrors > 5)
		{
			error = true;
		}
		
		return m_numOfErrors > 5; 
	}

}
