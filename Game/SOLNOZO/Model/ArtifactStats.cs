/*
 * Turns tab-separated table rows into artifact stat records and files them in a grid indexed by
 * artifact type and rarity, then by the row's version number. Each record keeps min/max bounds
 * plus coefficient lists for duration, use count and effect modifiers. Callers pass a roll to the
 * getters, and GetValueForRoll turns it into a value between that bound pair. Load must run first,
 * since it is the only shown code that fills the private fields.
 */
namespace SOLNOZO.Model {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Globalization;
  using DalviVan.SecureTypes;
  using SOLNOZO.Helpers;
  
  public class ArtifactStats {
    
    public string GetName() {
      return "{artifact name goes here}";
    }

    /// <summary>
    /// The stored bounds are in milliseconds, and the cast to long truncates any fraction the
    /// interpolation produces.
    /// </summary>
    public long GetDuration(double roll) {
      return (long)GetValueForRoll(m_durationMin.Get(), m_durationMax.Get(), m_durationCoeffs, roll);
    }

    /// <summary>
    /// Rounds the interpolated count to the nearest integer, so a roll landing at 3.6 uses yields
    /// 4.
    /// </summary>
    public int GetMaxUses(double roll) {
      return UnityEngine.Mathf.RoundToInt((float)GetValueForRoll(m_maxUsesMin.Get(), m_maxUsesMax.Get(), m_maxUsesCoeffs, roll));
    }

    public Artifact.Rarity GetRarity() {
      return m_rarity;
    }

    public Artifact.Type GetType() {
      return m_type;
    }

    /// <summary>
    /// Every effect on this artifact shares the one coefficient list, so a single roll places all
    /// modifiers at the same relative point of their own ranges. A missing effect type gives false
    /// with a modifier of 0.
    /// </summary>
    public bool TryGetEffect(int effectType, double roll, out float modifier) {
      if (m_effects.ContainsKey(effectType)) {
        var effect = m_effects[effectType];
        modifier = (float)GetValueForRoll((float)effect.minValue, (float)effect.maxValue, m_effectsCoeffs, roll);
        return true;
      }
      modifier = 0f;
      return false;
    }
    
    /// <summary>
    /// Returns one entry per effect loaded for this row, each computed with the same roll.
    /// </summary>
    public Dictionary<int, float> GetEffects(double roll) {
      var ret = new Dictionary<int, float>();
      foreach (var type in m_effects.Keys) {
        float modifier;
        TryGetEffect(type, roll, out modifier);
        ret[type] = modifier;
      }
      return ret;
    }
    
    public ArtifactStats.Part[] GetParts() {
      return m_parts;
    }

    public ArtifactStats.Key GetKey() {
      return new ArtifactStats.Key(m_type, m_rarity);
    }
    
    /// <summary>
    /// Evaluates the coefficient curve at the roll, divides by the curve's value at roll 1 and uses
    /// that ratio to interpolate. For example, with min 10, max 20 and a ratio of 0.5, the result
    /// is 15.
    /// </summary>
    private static double GetValueForRoll(double min, double max, double[] coeffs, double roll) {
      var typeCoeff = (float)MathUtilities.Horner(coeffs, roll);
      var maxTypeCoeff = (float)MathUtilities.Horner(coeffs, 1);
      // A curve worth zero at roll 1 would divide by zero, so a tiny divisor is used in its place.
      if (maxTypeCoeff == 0) {
        maxTypeCoeff = 0.000001f;
      }
      // Mathf.Lerp clamps its factor to 0..1, so ratios above 1, including the huge ones from the
      // zero guard, give max.
      return UnityEngine.Mathf.Lerp((float)min, (float)max, typeCoeff / maxTypeCoeff);
    }
    

    public static Dictionary<int, List<ArtifactStats>>[,] LoadFromResource(string path) {
      var asset = UnityEngine.Resources.Load(path) as UnityEngine.TextAsset;
      return Load(asset.text);
    }
    
    public static Dictionary<int, List<ArtifactStats>>[,] Load(string data) {
      // One cell per member of each enum, indexed by the enum's integer value, so those values
      // must lie below the member count.
      var ret = new Dictionary<int, List<ArtifactStats>>[System.Enum.GetValues(typeof(Artifact.Type)).GetLength(0), System.Enum.GetValues(typeof(Artifact.Rarity)).GetLength(0)];
      var lines = data.Split('\n');
      // Starts at 1 so the header row is skipped.
      for (var i = 1; i < lines.Length; ++i) {
        // tab separated values
        var columns = lines[i].Split('\t');
        // Short rows, such as a blank last line, are skipped.
        if (columns != null && columns.Length > 11) {
          var stats = new ArtifactStats();

          var colIndex = 0;
          var version = int.Parse(columns[colIndex++]);
          
          // On an unknown alias TryGetValue writes the enum's default value, so the row is still
          // stored under that type.
          if (!TYPE_ALIASES.TryGetValue(columns[colIndex++], out stats.m_type)) {
            Debug.LogError("ArtifactStats: Unknown type: " + columns[colIndex - 1]);
          }
          
          if (!RARITY_ALIASES.TryGetValue(columns[colIndex++], out stats.m_rarity)) {
            Debug.LogError("ArtifactStats: Unknown rarity: " + columns[colIndex - 1]);
          }

          string[] effectTypes = columns[colIndex++].Split(',');
          string[] minValues = columns[colIndex++].Split(',');
          string[] maxValues = columns[colIndex++].Split(',');
          stats.m_effects = new Dictionary<int, ArtifactStats.Effect>();
          // The min and max lists are read at the same positions, so each must hold at least as
          // many entries as the effect list.
          for (int j = 0; j < effectTypes.Length; ++j) {
            int effectType;
            
            // An unknown name leaves effectType at 0, so the effect is stored under id 0.
            if (!EFFECT_ALIASES.TryGetValue(effectTypes[j].Trim(), out effectType)) {
              Debug.LogError("ArtifactStats: Unknown effect type: " + effectTypes[j].Trim());
            }

            var maxValue = Single.Parse(maxValues[j].Trim(), CultureInfo.InvariantCulture);
            var minValue = Single.Parse(minValues[j].Trim(), CultureInfo.InvariantCulture);
            // Dictionary.Add throws on a repeated id, so a row's effect names must map to distinct
            // ids.
            stats.m_effects.Add(effectType, new ArtifactStats.Effect(minValue, maxValue));
          }
          
          stats.m_effectsCoeffs = LoadCoeffs(columns[colIndex++]);
          // The table gives hours: 2 becomes 2 * 60 * 60 * 1000 = 7,200,000 ms.
          stats.m_durationMin = new LongProtected(Int64.Parse(columns[colIndex++]) * 60 * 60 * 1000);
          stats.m_durationMax = new LongProtected(Int64.Parse(columns[colIndex++]) * 60 * 60 * 1000);
          stats.m_durationCoeffs = LoadCoeffs(columns[colIndex++]);
          stats.m_maxUsesMin = new IntProtected(Int32.Parse(columns[colIndex++]));
          stats.m_maxUsesMax = new IntProtected(Int32.Parse(columns[colIndex++]));
          stats.m_maxUsesCoeffs = LoadCoeffs(columns[colIndex++]);

          // Every loaded record gets a single part with frame 0 and color 0.
          stats.m_parts = new ArtifactStats.Part[1];
          stats.m_parts[0].frame = 0;
          stats.m_parts[0].color = 0;
          
          if (ret[(int)stats.m_type, (int)stats.m_rarity] == null) {
            ret[(int)stats.m_type, (int)stats.m_rarity] = new Dictionary<int, List<ArtifactStats>>();
          }
          // Each type/rarity cell builds its own version lists, so the same version is
          // acknowledged once per cell that uses it.
          if (!ret[(int)stats.m_type, (int)stats.m_rarity].ContainsKey(version)) {
            ret[(int)stats.m_type, (int)stats.m_rarity][version] = new List<ArtifactStats>();
            Artifact.AcknlowledgeVersion(version);
          }
          ret[(int)stats.m_type, (int)stats.m_rarity][version].Add(stats);
        }
      }
      return ret;
    }

    private static double[] LoadCoeffs(string data) {
      var values = data.Split(',');
      var ret = new List<double>();
      for (int j = 0; j < values.Length; ++j) {
        ret.Add(Double.Parse(values[j].Trim(), CultureInfo.InvariantCulture));
      }
      return ret.ToArray();
    }
    
    public static readonly Dictionary<string, Artifact.Type> TYPE_ALIASES = new Dictionary<string, Artifact.Type>() {
      { "PRODUCTION", Artifact.Type.Production },
      { "ACCELERATION", Artifact.Type.Acceleration },
      { "LOOT", Artifact.Type.Loot },
      { "BATTLE", Artifact.Type.Battle }
    };
    
    public static readonly Dictionary<string, Artifact.Rarity> RARITY_ALIASES = new Dictionary<string, Artifact.Rarity>() {
      { "UNCOMMON", Artifact.Rarity.Uncommon },
      { "RARE", Artifact.Rarity.Rare },
      { "LEGENDARY", Artifact.Rarity.Legendary },
      { "SPECIAL", Artifact.Rarity.Special }
    };
    
    /// <summary>
    /// Several names share an id, so for example GOLD and UPGRADE both map to 1 and cannot appear
    /// in the same row.
    /// </summary>
    public static readonly Dictionary<string, int> EFFECT_ALIASES = new Dictionary<string, int>() {
      { "GOLD", 1 },
      { "BEER", 2 },
      { "NECTAR", 4 },
      { "BUILD", 0 },
      { "UPGRADE", 1 },
      { "XP", 2 },
      { "PROT", 17 },
      { "ATS", 18 },
      { "DAMAGE", 19 },
      { "SPEED", 20 }
    };

    private struct Effect {
      public SecureFloat minValue;
      public SecureFloat maxValue;

      public Effect(float minValue, float maxValue) {
        this.minValue = (SecureFloat)minValue;
        this.maxValue = (SecureFloat)maxValue;
      }
    }
    
    public struct Part {
      public int frame;
      public int color;
    }

    public class Key {
      public Key(Artifact.Type type, Artifact.Rarity rarity) {
        this.Type = type;
        this.Rarity = rarity;
      }

      public Artifact.Type Type { get; private set; }

      public Artifact.Rarity Rarity { get; private set; }

      public override bool Equals(System.Object obj) {
        // If parameter is null return false.
        if (obj == null) {
          return false;
        }
        // If parameter cannot be cast to Key return false.
        Key p = obj as Key;
        if ((System.Object)p == null) {
          return false;
        }
        // Return true if the fields match:
        return this.Equals(p);
      }

      public bool Equals(Key p) {
        // If parameter is null return false:
        if ((object)p == null) {
          return false;
        }
        // Return true if the fields match:
        return (Type == p.Type) && (Rarity == p.Rarity);
      }

      /// <summary>
      /// Writes the type number followed by the rarity as two digits: type 2 with rarity 3 gives
      /// "203", which is 203.
      /// </summary>
      public override int GetHashCode() {
        var lhs = (int)this.Type;
        return Int32.Parse(lhs.ToString() + ((int)this.Rarity).ToString("D2"));
      }
    }

    private Artifact.Type m_type;
    private Artifact.Rarity m_rarity;
    private Dictionary<int, Effect> m_effects;
    private double[] m_effectsCoeffs;
    private LongProtected m_durationMin;
    private LongProtected m_durationMax;
    private double[] m_durationCoeffs;
    private IntProtected m_maxUsesMin;
    private IntProtected m_maxUsesMax;
    private double[] m_maxUsesCoeffs;
    protected Part[] m_parts;
  }
}
