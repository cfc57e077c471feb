// Stand-in for the HoneyTracks SDK (Tracking, Config, Item): takes the tracking calls and sends nothing. Its Transport is the game's own.
using System.Collections.Generic;

namespace HoneyTracks
{
	/// <summary>What the tracker is set up with.</summary>
	public class Config
	{
		public string ApiKey { get; set; } = string.Empty;
		public string Language { get; set; } = string.Empty;
		public string Space { get; set; } = string.Empty;
		public string UniqueCustomerIdentifier { get; set; } = string.Empty;
		public string Version { get; set; } = string.Empty;
		public int AutoCommitCycle { get; set; }
		public string TrackerUrl { get; set; } = string.Empty;
		/// <summary>Folder where unsent events are kept; empty for none.</summary>
		public string BackupPath { get; set; } = string.Empty;

		/// <summary>The parameters each event carries: the settings above and the time.</summary>
		public List<KeyValuePair<string, string>> GetParameterList(long timestamp)
		{
			return new List<KeyValuePair<string, string>>
			{
				new KeyValuePair<string, string>("ApiKey", ApiKey),
				new KeyValuePair<string, string>("Space", Space),
				new KeyValuePair<string, string>("Language", Language),
				new KeyValuePair<string, string>("UniqueCustomerIdentifier", UniqueCustomerIdentifier),
				new KeyValuePair<string, string>("Version", Version),
				new KeyValuePair<string, string>("Timestamp", timestamp.ToString())
			};
		}
	}

	/// <summary>A virtual good bought.</summary>
	public class Item
	{
		public Item(string id, string name, string category)
		{
			Id = id;
			Name = name;
			Category = category;
		}

		public string Id { get; private set; }
		public string Name { get; private set; }
		public string Category { get; private set; }
	}

	/// <summary>The tracker: every call is taken and nothing is sent.</summary>
	public class Tracking
	{
		readonly Config m_config;

		Tracking(Config config) { m_config = config; }

		public static Tracking Create(Config config) { return new Tracking(config ?? new Config()); }

		public Config GetConfig() { return m_config; }

		public void SetInstantCommit() { }

		public void BackupEvents(List<List<KeyValuePair<string, string>>> events) { }

		public void TrackLogin() { }

		public void TrackLogout() { }

		public void TrackSignup(string source) { }

		public void TrackLevelup(int level) { }

		public void TrackFeatureUsage(string feature, string action, string value, int count) { }

		public void TrackViralityInvitation(string channel, string type, int count) { }

		public void TrackViralityInviteAcceptance(string channel, string type, string sender) { }

		public void TrackVirtualCurrencyPurchase(int amount, string virtualCurrency, string name, float price, string currency, float payout, string payoutCurrency) { }

		public void TrackVirtualGoodsFeaturePurchase(string feature, string name, float price, string virtualCurrency, string category, int quantity, bool gift) { }

		public void TrackVirtualGoodsItemPurchase(string feature, Item item, float price, string virtualCurrency, string category, int quantity, bool gift) { }
	}
}
