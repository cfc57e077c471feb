/*
 * Decides whether a game feature is on for a given A/B test group, with an override table that
 * takes precedence over the group mapping. IsEnabled looks at the overrides first and then at the
 * static map from each feature to the groups that receive it. IsForced reports only overrides set
 * to true. LoadForcedFromString and SetForced each replace the whole override table. Both queries
 * raise OnFeatureEnabledCheck before reading, so subscribers can run first.
 */
using System;
using System.Collections.Generic;

public static class FeatureExtensions
{
  static public event Action OnFeatureEnabledCheck;

  /// <summary>
  /// IsEnabled indexes this map directly, so a queried feature must either appear here or have an
  /// override. One group can enable several features: ForgeAndTutorialA turns on both NoForge and
  /// NoTutorial.
  /// </summary>
  static private Dictionary<Feature, AbTest.Group[]> groupsTesting = new Dictionary<Feature, AbTest.Group[]>
  {
    { Feature.GemsConfirmation, new AbTest.Group[] { AbTest.Group.GemsConfirmationGroupA } },
    { Feature.FakeBattle, new AbTest.Group[] { AbTest.Group.FakeBattleGroupB, AbTest.Group.FakeBattleGroupC, AbTest.Group.FakeBattleGroupD } },
    { Feature.NoForge, new AbTest.Group[] { AbTest.Group.ForgeAndTutorialA, AbTest.Group.ForgeAndTutorialB} },
    { Feature.NoTutorial, new AbTest.Group[] { AbTest.Group.ForgeAndTutorialA, AbTest.Group.ForgeAndTutorialC} },
    { Feature.NewAchievements, new AbTest.Group[] { AbTest.Group.NewAchievementsA} },
    { Feature.DiscoutedPrices, new AbTest.Group[] { AbTest.Group.DiscountedPriceA} },
    { Feature.SimpleAchievementAnim, new AbTest.Group[] { AbTest.Group.SimpleAchievementAnimA} },
    { Feature.ShowNoPopups, new AbTest.Group[] { AbTest.Group.NoPopupsB, AbTest.Group.NoPopupsC} },
    { Feature.ShowNoSalesPopups, new AbTest.Group[] { AbTest.Group.NoPopupsB } },
    { Feature.BonusOffer, new AbTest.Group[] { AbTest.Group.BonusOfferB, AbTest.Group.BonusOfferC} },
    { Feature.BonusOfferV2, new AbTest.Group[] { AbTest.Group.BonusOfferC} },
    { Feature.ShowRealCurrency, new AbTest.Group[] { AbTest.Group.RealCurrency } },
    { Feature.RunOldWars, new AbTest.Group[] { AbTest.Group.OldWars } },
  };
  /// <summary>
  /// An entry set to false still counts in IsEnabled, where it disables the feature for every
  /// group.
  /// </summary>
  static private Dictionary<Feature, bool> forced = new Dictionary<Feature, bool>();

  static public bool IsForced(this Feature feature)
  {
    if (OnFeatureEnabledCheck != null)
    {
      OnFeatureEnabledCheck();
    }
    // An override stored as false reads as not forced here.
    return forced.ContainsKey(feature) && forced[feature] == true;
  }

  static public bool IsEnabled(this Feature feature, AbTest.Group group)
  {
    if (OnFeatureEnabledCheck != null)
    {
      OnFeatureEnabledCheck();
    }
    // The override wins even when it is false.
    if (forced.ContainsKey(feature))
    {
      return forced[feature];
    }

    // For example, FakeBattle with FakeBattleGroupC matches the second entry and returns true.
    foreach(AbTest.Group enabledGroup in groupsTesting[feature])
    {
      if (enabledGroup == group)
      {
        return true;
      }
    }
    return false;
  }

  static public void LoadForcedFromString(string forcedFeaturesString)
  {
    // The table is cleared before the empty-input check, so null or "" removes every override.
    forced.Clear();
    if (string.IsNullOrEmpty(forcedFeaturesString))
    {
      return;
    }

    // The expected format is alternating "feature;flag" pairs, such as "3;1;5;0", which forces
    // feature 3 on and feature 5 off. Any flag other than "1" means off. Add throws on a repeated
    // feature.
    string[] arrayString = forcedFeaturesString.Split(';');

    for (int i = 0; i < arrayString.Length; i = i + 2)
    {
      forced.Add((Feature)int.Parse(arrayString[i]), arrayString[i + 1] == "1");
    }
  }

  static public void SetForced(Dictionary<Feature, bool> newForced)
  {
    // The caller's dictionary is stored by reference, so later changes the caller makes to it take
    // effect here.
    forced = newForced;
  }
}
