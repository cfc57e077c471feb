/*
 * Maps asset names to bundle ids read from a tab-separated table and answers reverse queries by
 * scanning every entry. A plain row adds its name and three variants with " Edit", " Attack" and "
 * Undead" appended, each with its own id. Rows whose name contains TEXTURES or DATABASE add only
 * their own entry. The per-bundle queries strip those markers so callers get base names, each
 * listed once.
 */
namespace SOLNOZO.Model {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  
  public class AssetBundlesStats {
    Dictionary<string, int> assetNameToBundleId = new Dictionary<string, int>();
    public const int MAX_ID = 400;

    public int GetBundleIdForAsset(string name) {
      if (assetNameToBundleId.ContainsKey(name)) {
        return assetNameToBundleId[name];
      } 
      // Unknown names give -1, not an exception.
      return -1;
    }

    public List<string> GetAssetsForBundleId(int bundleId) {
      var ret = new List<string>();
      foreach (var kvp in assetNameToBundleId) {
        if (kvp.Value == bundleId) {
          ret.Add(kvp.Key);
        }
      }
      return ret;
    }

    public List<string> GetBaseAssetsForBundleId(int bundleId) {
      var ret = new List<string>();
      foreach (var kvp in assetNameToBundleId) {
        // Only TEXTURES names are left out here. Each variant word is removed wherever it appears,
        // so "Tower Attack" becomes "Tower", merging with its base entry.
        if (kvp.Value == bundleId && !kvp.Key.Contains("TEXTURES")) {
          var key = kvp.Key;
          key = key.Replace("Attack", string.Empty);
          key = key.Replace("Edit", string.Empty);
          key = key.Replace("Undead", string.Empty);
          key = key.Trim();
          if (!ret.Contains(key)) {
            ret.Add(key);
          }
        }
      }
      return ret;
    }

    public List<string> GetTextureAssetsForBundleId(int bundleId) {
      var ret = new List<string>();
      foreach (var kvp in assetNameToBundleId) {
        if (kvp.Value == bundleId && kvp.Key.Contains("TEXTURES")) {
          var key = kvp.Key;
          // No trim follows, so spaces around the removed marker stay in the name.
          key = key.Replace("TEXTURES", string.Empty);
          if (!ret.Contains(key)) {
            ret.Add(key);
          }
        }
      }
      return ret;
    }

    public List<string> GetDataAssetsForBundleId(int bundleId) {
      var ret = new List<string>();
      foreach (var kvp in assetNameToBundleId) {
        if (kvp.Value == bundleId && kvp.Key.Contains("DATABASE")) {
          var key = kvp.Key;
          key = key.Replace("DATABASE", string.Empty);
          if (!ret.Contains(key)) {
            ret.Add(key);
          }
        }
      }
      return ret;
    }

    public static AssetBundlesStats LoadFromResource(string path) {
      var asset = UnityEngine.Resources.Load(path) as UnityEngine.TextAsset;
      return Load(asset.text);
    }

    public static AssetBundlesStats LoadFromStats(string path) {
      var asset = UnityEngine.Resources.Load(path) as UnityEngine.TextAsset;
      return Load(asset.text);
    }

    public static AssetBundlesStats Load(string data) {
      var ret = new AssetBundlesStats();
      var lines = data.Split('\n');
      // Starts at 1 to skip the header row.
      for (var i = 1; i < lines.Length; ++i) {
        // tab separated values
        var columns = lines[i].Split('\t');
        if (columns != null && columns.Length > 1) {
          var colIndex = 0;
          var key = columns[colIndex++];
          // Add throws on a repeated name, including a generated variant colliding with a row of
          // that name.
          ret.assetNameToBundleId.Add(key, Int32.Parse(columns[colIndex++]));

          if (!key.Contains("TEXTURES") && !key.Contains("DATABASE")) {
            // Plain rows must carry three more id columns, read in Edit, Attack, Undead order.
            ret.assetNameToBundleId.Add(key + " Edit", Int32.Parse(columns[colIndex++]));
            ret.assetNameToBundleId.Add(key + " Attack", Int32.Parse(columns[colIndex++]));
            ret.assetNameToBundleId.Add(key + " Undead", Int32.Parse(columns[colIndex++]));
          }
        }
      }
      return ret;
    }
  }
}
