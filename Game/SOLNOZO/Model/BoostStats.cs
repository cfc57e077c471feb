/*
 * Parses boost level rows from a tab-separated table into a list in file order. It exposes each
 * multiplier as a raw float and as a display string. The static arrays hold four colors or color
 * tags for display. Loading skips the header row and any row with fewer than seven columns.
 */
namespace SOLNOZO.Model {
  using System;
  using System.Collections.Generic;
  using DalviVan.SecureTypes;
  using SOLNOZO.Helpers;
  using UnityEngine;

  public class BoostStats {
  
    public const int MAX_BOOST_LEVEL = 4;

    public static Color[] RANGE_COLORS = {
      new Color(1.0f, 1.0f, 1.0f, 1.0f),
      new Color(1.0f, 0.8f, 0.2f, 1.0f),
      new Color(1.0f, 0.3f, 0.3f, 1.0f),
      new Color(0.4f, 0.9f, 0.9f, 1.0f)
    };

    public static readonly string[] TEXT_COLORS = { "[#FFFFFF]",
      "[#FFAE2F]",
      "[#E64418]",
      "[#0DEBF0]" };

    public static readonly Color[] UPGRADE_COLORS = {
      new Color(1.0f, 1.0f, 1.0f, 1.0f),
      new Color(1f, 0.66f, 0.08f, 1.0f),
      new Color(1.0f, 0.43f, 0.1f, 1.0f),
      new Color(0.09f, 0.7f, 1.0f, 1.0f)
    };

    public float GetDmgMultiplier() {
      return (float)m_dmgMultiplier;
    }

    public string GetDmgMultiplierString() {
      // Shows the gain over 1: a multiplier of 1.25 gives "25%".
      return Mathf.RoundToInt((((float)m_dmgMultiplier) - 1) * 100) + "%";
    }

    public float GetCritChance() {
      return (float)m_critChance;
    }

    public string GetCritChanceString() {
      // A chance of 0.15 gives "15%".
      return Mathf.RoundToInt((float)m_critChance * 100) + "%";
    }

    public float GetCritMultiplier() {
      return (float)m_critMultiplier;
    }

    public string GetCritMultiplierString() {
      return "x" + m_critMultiplier.GetValue();
    }

    public float GetProtMultiplier() {
      return (float)m_protMultiplier;
    }

    public string GetProtMultiplierString() {
      // Shows the reduction below 1: a multiplier of 0.8 gives "20%".
      return Mathf.RoundToInt((1 - ((float)m_protMultiplier)) * 100) + "%";
    }

    public int GetSwitchCost() {
      return m_switchCost.Get();
    }
    
    public int GetSwitchTime() {
      return m_switchTime.Get();
    }
    
    public static List<BoostStats> LoadFromResource(string path) {
      var asset = Resources.Load(path) as TextAsset;
      return Load(asset.text);
    }
  
    public static List<BoostStats> Load(string data) {
      var lvlBoostStats = new List<BoostStats>();
      
      var lines = data.Split('\n');
      for (var i = 1; i < lines.Length; ++i) {
        // tab separated values
        var columns = lines[i].Split('\t');
        if (columns != null && columns.Length > 6) {
          var stats = new BoostStats();
          
          var colIndex = 0;
          stats.m_level = new IntProtected(Int32.Parse(columns[colIndex++]));
          // Invariant culture keeps '.' as the decimal separator whatever the device locale.
          stats.m_dmgMultiplier = (SecureFloat)Single.Parse(columns[colIndex++], System.Globalization.CultureInfo.InvariantCulture);
          stats.m_critChance = (SecureFloat)Single.Parse(columns[colIndex++], System.Globalization.CultureInfo.InvariantCulture);
          stats.m_critMultiplier = (SecureFloat)Single.Parse(columns[colIndex++], System.Globalization.CultureInfo.InvariantCulture);
          stats.m_protMultiplier = (SecureFloat)Single.Parse(columns[colIndex++], System.Globalization.CultureInfo.InvariantCulture);
          // The table value is scaled by 60 on load, so 5 becomes 300.
          stats.m_switchTime = new IntProtected(Int32.Parse(columns[colIndex++]) * 60);
          stats.m_switchCost = new IntProtected(Int32.Parse(columns[colIndex++]));
          
          lvlBoostStats.Add(stats);
        }
      }
      return lvlBoostStats;
    }

    private IntProtected m_level;
    private SecureFloat m_dmgMultiplier;
    private SecureFloat m_critChance;
    private SecureFloat m_critMultiplier;
    private SecureFloat m_protMultiplier;
    private IntProtected m_switchCost;
    private IntProtected m_switchTime;
  }
}
