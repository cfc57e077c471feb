/*
 * Parses a server string into EventData records and answers questions about each event's kind,
 * discount, pack price and remaining time. Events are split on '#' and fields on '^': id, end
 * time, numeric type, then fields whose layout depends on the type. Parsing also fixes the
 * millisecond end time that SecondsLeftToEnd later compares with GameManager's clock.
 */
using UnityEngine;
using System.Collections.Generic;
using DalviVan.SecureTypes;
using SOLNOZO.Helpers;

using SOLNOZO.Model;

public class EventData {
	/// <summary>
	/// Values 1–6 count as battle events, 7–16 and 18 as discount events, and 17 as one-time; the
	/// Is...Event methods test these numbers, so renumbering changes how a type is parsed.
	/// </summary>
	public enum Type {
		Double_Gold = 1,
		Double_Beer = 2,
		Double_Nectar = 3,
		Double_Crowns = 4,
		Double_Loot = 5,
		Double_Loot_And_Crowns = 6,
		
		Discount_Craft_Item = 7,
		Discount_Craft_Artifact = 8,
		Discount_Acceleration = 9,
		Discount_Gold = 10,
		Discount_Beer = 11,
		Discount_Nectar = 12,
		
		Discount_Hero_Buy = 13,
		Discount_All_Heroes = 14,
		Discount_Auto_Rearm = 15,
		Discount_Protection = 16,

		Add_Gem_Tree = 17,
		
		Discount_Item_Craft_Pack = 18,
				
	}

	public IntProtected id = new IntProtected(0);
	public System.DateTime endTimestamp;
	public Type type;	
	public List<EventTier> tiers;
	
	private SecureFloat _lootMultiplier;
	/// <summary>
	/// For battle events this is a reward multiplier, 2 if none is sent. For discount and pack
	/// events it is the fraction taken off a price, 0.5 if none is sent.
	/// </summary>
	public float lootMultiplier
	{
		get{
			return _lootMultiplier.GetValue();
		}
		set{ _lootMultiplier.SetValue(value);
		}
	}
	
	public int discountType;
	
	private long endTimestampInMiliseconds;

	public int packSize;

	
	public EventData () {
	}
	
	/// <summary>
	/// Returns null for null or empty text, and empty segments are dropped. A missing field throws
	/// IndexOutOfRangeException and a non-numeric one throws FormatException.
	/// </summary>
	public static EventData[] SpecialEventDataFromString(string text) {
		
		if (string.IsNullOrEmpty(text))
			return null;
		string[] events_data = text.Split(new char[]{'#'}, System.StringSplitOptions.RemoveEmptyEntries);
		EventData[] ret = new EventData[events_data.Length];
		
		for (int i = 0; i < events_data.Length; i++) {
			
			ret[i] = new EventData();
			ret[i].tiers = new List<EventTier>();
			string[] items = events_data[i].Split(new char[]{'^'}, System.StringSplitOptions.RemoveEmptyEntries);
			
			int it = 0;
			ret[i].id = new IntProtected(int.Parse(items[it++]));
			ret[i].endTimestamp = SOLNOZO.Model.WorldStats.ParseDateTime(items[it++]);
			ret[i].type = (Type)int.Parse(items[it++]);

			if(ret[i].IsBattleEvent())
			{
				string[] tiersStr = items[it++].Split(new char[]{'|'}, System.StringSplitOptions.RemoveEmptyEntries);
				// Exactly three tiers are read. For 3&10|6&25|9&50, battleNum/gemsNum become 3/10,
				// 6/25 and 9/50.
				for (int j = 0; j < 3; j++) {
					string[] currTier = tiersStr[j].Split(new char[]{'&'}, System.StringSplitOptions.RemoveEmptyEntries);
					EventTier newTier = new EventTier();
					newTier.battleNum.Set(int.Parse(currTier[0]));
					newTier.gemsNum.Set(int.Parse(currTier[1]));
					ret[i].tiers.Add(newTier);
				}
				// A fifth '^' field after the tier list holds the multiplier; with only four
				// fields the default applies.
				if (items.Length > 4) {
					ret[i].lootMultiplier = 	 float.Parse(items[it++]);
				}
				else {
					ret[i].lootMultiplier = 2.0f;
				}
			}
			else if (ret[i].type == EventData.Type.Discount_Item_Craft_Pack) 
			{
				// Non-battle events are treated as ending earlier than the sent time; battle
				// events keep the time as sent.
				ret[i].endTimestamp = new System.DateTime (ret[i].endTimestamp.Ticks - 
				                                           600000000 /*10 minutes*/);			
				ret[i].packSize = int.Parse(items[it++]);
				ret[i].lootMultiplier = float.Parse(items[it++]);
			}
			else if(ret[i].IsDiscountEvent())
			{
				ret[i].endTimestamp = new System.DateTime (ret[i].endTimestamp.Ticks - 
				                                           600000000 /*10 minutes*/);			
				// Five fields give discountType and then the fraction. Four give only the
				// fraction. Three leave the 0.5 default.
				if(items.Length > 4) {
					ret[i].discountType = int.Parse(items[it++]);
					ret[i].lootMultiplier = float.Parse(items[it++]);
				}
				else if(items.Length > 3) {
					ret[i].lootMultiplier = float.Parse(items[it++]);
				}
				else {
					ret[i].lootMultiplier = 0.5f;
				}
			}
			else if(ret[i].IsOneTimeEvent())
			{
				ret[i].endTimestamp = new System.DateTime (ret[i].endTimestamp.Ticks - 
				                                           600000000 /*10 minutes*/);			
			}
			
			
			// 10,000 ticks of 100 ns make one millisecond; later changes to endTimestamp are not
			// reflected here.
			ret[i].endTimestampInMiliseconds = ret[i].endTimestamp.Ticks/ 10000;
		}
		
		return ret;
	}
	
	/// <summary>
	/// A 0.5 discount on 99 gives FloorToInt(49.5) = 49; without a matching discount the full price
	/// is returned.
	/// </summary>
	public static int ApplyDiscount (Type type, EventData eventData, bool originally, int fullPrice) {
		return Mathf.FloorToInt (GetDiscount(type, eventData, originally) * fullPrice);
	}
	
	/// <summary>
	/// With originally true the factor is 1. Otherwise eventData is replaced by GameManager's
	/// cached discount event, and 1 - lootMultiplier applies only if that event's type matches; in
	/// every other case the factor is 1.
	/// </summary>
	public static float GetDiscount (Type type, EventData eventData, bool originally) {
		if (!originally) {
			eventData = GameManager.Instance != null ? GameManager.Instance.CachedDiscountEventData : null;
		}
		return (!originally) && (eventData != null) && (eventData.type == type) ? (1f - eventData.lootMultiplier) : 1f;
	}
	
	public long GetEndTimeInMiliseconds() {
		return endTimestampInMiliseconds;
	}

	/// <summary>
	/// Double_Loot and Double_Loot_And_Crowns also count as double gold here, and likewise for beer
	/// and nectar.
	/// </summary>
	public bool IsDoubleGold(){
		return (type == Type.Double_Gold) ||
			(type == Type.Double_Loot) ||
			(type == Type.Double_Loot_And_Crowns);
	}
	
	public bool IsDoubleBeer() {
		return (type == Type.Double_Beer) ||
				(type == Type.Double_Loot) ||
				(type == Type.Double_Loot_And_Crowns);
	}

	public bool IsDoubleNectar(){
		return (type == Type.Double_Nectar) ||
				(type == Type.Double_Loot) ||
				(type == Type.Double_Loot_And_Crowns);
	}
	
	public bool IsDoubleCrowns(){
		return (type == Type.Double_Crowns) ||
				(type == Type.Double_Loot_And_Crowns);
	}
	
	public bool IsBattleEvent(){
		return (((int) type) > 0) && (((int) type) < 7);
	}
	
	public bool IsDiscountEvent() {
		return ((((int) type) > 6) && (((int) type) < 17)) ||
			(type == EventData.Type.Discount_Item_Craft_Pack);
	}

	public bool IsOneTimeEvent() {
		return type == EventData.Type.Add_Gem_Tree;
	}
		
	/// <summary>
	/// Truncates, so a multiplier of 0.25 gives -25%.
	/// </summary>
	public string GetDiscountProcent() {
		return "-" + (int)(lootMultiplier * 100) + "%";
	}

	/// <summary>
	/// Multiplies pack size by one item's gem price at the level of GetMaxedHero's hero, scales by
	/// 1 - lootMultiplier and floors the result; other event types give 0.
	/// </summary>
	public int GetPackPrice(SOLNOZO.Model.Player player) {
		if (type == EventData.Type.Discount_Item_Craft_Pack) {
			return Mathf.FloorToInt((1 - lootMultiplier) * packSize
			                        * WorldStats.GetInstance().GetItemPriceStatsByHeroLevel(player.GetMaxedHero().GetLevel()).GetPriceInGems(null, true));
		}
		else return 0;
	}

	public int GetPackOldPrice(SOLNOZO.Model.Player player) {
		if (type == EventData.Type.Discount_Item_Craft_Pack) {
			return (packSize * WorldStats.GetInstance().GetItemPriceStatsByHeroLevel(player.GetMaxedHero().GetLevel()).GetPriceInGems(null, true));
		}
		else return 0;
	}

	public bool HasEnded() {
		return SecondsLeftToEnd () <= 0;
	}

	/// <summary>
	/// Integer division truncates, so with 999 ms left this gives 0 and HasEnded already reports
	/// the event as ended.
	/// </summary>
	public int SecondsLeftToEnd () {
		return (int)((GetEndTimeInMiliseconds() - GameManager.GetTimeNowInMiliseconds ()) / 1000);
	}
}

public class EventTier {
	public IntProtected battleNum = new IntProtected(0);
	public IntProtected gemsNum= new IntProtected(0);
}
