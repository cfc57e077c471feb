// Stand-in for the HoneyTracks SDK (Tracking, Config, Item): each tracking call becomes an event of
// the SDK's Transport, which the game holds as its own code (Game/HoneyTracks) and which
// posts the events through the game to the tracker's address. That address is a setting
// (Config.DefaultTrackerUrl) that the program points at its server. Built into the game's assembly,
// as the SDK's sources were, since the Transport is internal to it.
using System.Collections.Generic;
using HoneyTracks.Helper;

namespace HoneyTracks
{
	/// <summary>What the tracker is set up with.</summary>
	public class Config
	{
		/// <summary>Where the events go unless a config says otherwise.</summary>
		public static string DefaultTrackerUrl = string.Empty;

		public string ApiKey { get; set; } = string.Empty;
		public string Language { get; set; } = string.Empty;
		public string Space { get; set; } = string.Empty;
		public string UniqueCustomerIdentifier { get; set; } = string.Empty;
		public string Version { get; set; } = string.Empty;
		public int AutoCommitCycle { get; set; }
		public string TrackerUrl { get; set; } = DefaultTrackerUrl;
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

	/// <summary>
	/// The tracker: each call queues an event named by the call, with its arguments, on the
	/// Transport. The queue is sent on the first call after every AutoCommitCycle seconds, and at
	/// once when it is full.
	/// </summary>
	public class Tracking
	{
		readonly Config m_config;
		readonly Transport m_transport;
		long m_lastCommit = long.MinValue / 2;

		Tracking(Config config)
		{
			m_config = config;
			m_transport = new Transport(config) { Tracking = this };
		}

		public static Tracking Create(Config config) { return new Tracking(config ?? new Config()); }

		public Config GetConfig() { return m_config; }

		public void SetInstantCommit()
		{
			m_lastCommit = TimeHelper.GetCurrentTimestampMilliseconds();
			do
			{
				m_transport.Commit();
			}
			while (m_transport.NeedRetransmit);
		}

		public void BackupEvents(List<List<KeyValuePair<string, string>>> events) { m_transport.Backup(events); }

		void Track(string action, params string[] keysAndValues)
		{
			long now = TimeHelper.GetCurrentTimestampMilliseconds();
			var data = new List<KeyValuePair<string, string>>();
			for (int i = 0; i + 1 < keysAndValues.Length; i += 2)
				data.Add(new KeyValuePair<string, string>(keysAndValues[i], keysAndValues[i + 1]));
			m_transport.setTimestamp(now);
			m_transport.AddEvent(action, data);
			if (now - m_lastCommit >= m_config.AutoCommitCycle * 1000L)
				SetInstantCommit();
		}

		public void TrackLogin() { Track("Login"); }

		public void TrackLogout() { Track("Logout"); }

		public void TrackSignup(string source) { Track("Signup", "Source", source); }

		public void TrackLevelup(int level) { Track("Levelup", "Level", level.ToString()); }

		public void TrackFeatureUsage(string feature, string action, string value, int count)
		{
			Track("FeatureUsage", "Feature", feature, "FeatureAction", action, "Value", value, "Count", count.ToString());
		}

		public void TrackViralityInvitation(string channel, string type, int count)
		{
			Track("ViralityInvitation", "Channel", channel, "Type", type, "Count", count.ToString());
		}

		public void TrackViralityInviteAcceptance(string channel, string type, string sender)
		{
			Track("ViralityInviteAcceptance", "Channel", channel, "Type", type, "Sender", sender);
		}

		public void TrackVirtualCurrencyPurchase(int amount, string virtualCurrency, string name, float price, string currency, float payout, string payoutCurrency)
		{
			Track("VirtualCurrencyPurchase", "Amount", amount.ToString(), "VirtualCurrency", virtualCurrency, "Name", name, "Price", price.ToString(),
				"Currency", currency, "Payout", payout.ToString(), "PayoutCurrency", payoutCurrency);
		}

		public void TrackVirtualGoodsFeaturePurchase(string feature, string name, float price, string virtualCurrency, string category, int quantity, bool gift)
		{
			Track("VirtualGoodsPurchase", "Feature", feature, "Name", name, "Price", price.ToString(), "VirtualCurrency", virtualCurrency,
				"Category", category, "Quantity", quantity.ToString(), "Gift", gift ? "1" : "0");
		}

		public void TrackVirtualGoodsItemPurchase(string feature, Item item, float price, string virtualCurrency, string category, int quantity, bool gift)
		{
			Track("VirtualGoodsPurchase", "Feature", feature, "ItemId", item.Id, "Name", item.Name, "ItemCategory", item.Category, "Price", price.ToString(),
				"VirtualCurrency", virtualCurrency, "Category", category, "Quantity", quantity.ToString(), "Gift", gift ? "1" : "0");
		}
	}
}
