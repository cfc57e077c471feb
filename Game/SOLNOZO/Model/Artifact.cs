/*
 * Models a crafted artifact whose properties are almost all read from fixed character spans of a
 * hex hash string: a rarity roll, a type digit, a stats or special index, and the percent,
 * duration and uses rolls, which WorldStats turns into concrete stats. A constructor that takes a
 * hash runs ProcessNewItem, which normalises out-of-range parts of the hash against the current
 * storage before stats are picked. Loading goes through FromString, which builds a plain Artifact
 * to resolve the hash and type and then moves the result into the matching Production, Loot,
 * Acceleration or Battle subclass. Activation is tracked as millisecond timestamps plus a charge
 * counter, and SerializeToString writes the colon-separated record that FromString reads back.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

namespace SOLNOZO.Model
{
    public class Artifact
    {
        public enum Rarity { Uncommon, Rare, Legendary, Special }
        public enum Type { Production, Loot, Acceleration, Battle }

        public static Color TEXT_COLOR = new Color( 255.0f / 255.0f, 196.0f / 255.0f, 0.0f / 255.0f );
        public static Color TEXT_COLOR_INACTIVE = new Color( 0.5f, 98.0f / 255.0f, 0.0f / 255.0f );

        /// <summary>
        /// Version given to artifacts made by the crafting-type constructor; AcknlowledgeVersion
        /// only ever raises it, so it follows the highest version seen.
        /// </summary>
        public static int CurrentVersion = 2;
        /// <summary>
        /// FromString splits on the first character of this string only.
        /// </summary>
        public static String Separator = ":";
        /// <summary>
        /// Sizes of the name-part pools: PrefixNumber, SufixNumber and NameNumber reduce hash
        /// values modulo these and add one, giving 1..47, 1..42 and 1..7.
        /// </summary>
        private static uint PREFIX_COUNT = 47;
        private static uint SUFIX_COUNT = 42;
        private static uint NAME_COUNT = 7;
        
        protected int m_version = -1;
        protected string m_hash = null;
        protected Craft.CraftingType m_craftingType = Craft.CraftingType.BasicArtifact;
        /// <summary>
        /// -1 means the type is not yet known; GetArtifactType returns this field for version 2 and
        /// later, while version 1 derives the type from the hash or special stats.
        /// </summary>
        protected int m_artifactType = -1;
        private int m_storageId = -1;
        /// <summary>
        /// Stats entry chosen by StatsNumber among those for this type, rarity and version; special
        /// artifacts normally leave it unset, because their duration, uses and texts come from
        /// special stats instead.
        /// </summary>
        protected ArtifactStats m_stats;
        /// <summary>
        /// Both timestamps are milliseconds; serialization stores them as whole seconds. For
        /// specials the expiration doubles as the end of the cooldown.
        /// </summary>
        protected long m_activationTime = 0;
        protected long m_expirationTime = 0;
        protected int m_chargesUsed = 0;

        /// <summary>
        /// Set only by the rarity-override constructor; when present they take precedence over the
        /// hash in GetRarity and GetArtifactType.
        /// </summary>
        private Rarity? m_forcedRarity = null;
        private Type? m_forcedType = null;
        
        /// <summary>
        /// The type argument is kept only for master artifacts with a non-negative value.
        /// ProcessNewItem then rewrites parts of the hash against the storage and picks stats, so
        /// WorldStats must be loaded before this runs.
        /// </summary>
        public Artifact(string hash, Craft.CraftingType craftType, ArtifactStorage storage, int version, Artifact.Type? artifactType)
        {
            m_hash = hash;
            m_craftingType = craftType;
            m_version = version;
            if (craftType == Craft.CraftingType.MasterArtifact && artifactType.HasValue && artifactType.Value >= 0)
                m_artifactType = (int)artifactType.Value;

            ProcessNewItem(storage);
        }

        protected Artifact() {}

        /// <summary>
        /// Used by GetCopy to re-create an artifact as its typed subclass. Stats are looked up
        /// again instead of copied; a special takes entry 0 of the table for the rarity one below
        /// Special. The storage ID stays -1 here, and Replace assigns it.
        /// </summary>
        protected Artifact(Artifact artifact)
        {
            m_version = artifact.m_version;
            m_hash = artifact.m_hash;
            m_craftingType = artifact.m_craftingType;
            m_activationTime = artifact.m_activationTime;
            m_expirationTime = artifact.m_expirationTime;
            m_chargesUsed = artifact.m_chargesUsed;
            m_artifactType = artifact.m_artifactType;
            m_stats = WorldStats.GetInstance().GetArtifactStats(GetArtifactType(), IsSpecial() ? GetRarity() - 1 : GetRarity(), Version)[IsSpecial() ? 0 : (int)StatsNumber];
        }

        /// <summary>
        /// Builds a placeholder carrying the sentinel hash that IsNew tests for; no stats are
        /// assigned, so GenerateFromHash or SetHash must supply a real hash before duration, uses
        /// or effects are read.
        /// </summary>
        public Artifact(Craft.CraftingType craftType, int artifactType = -1)
        {
            m_hash = "<N3w173M<";
            m_craftingType = craftType;
            m_version = CurrentVersion;
            if (m_craftingType == Craft.CraftingType.MasterArtifact)
                m_artifactType = artifactType;
        }

        /// <summary>
        /// Copies an artifact under a forced rarity and, for a special source, also pins the type,
        /// since a changed rarity would otherwise stop the type lookup through special stats. It
        /// writes 0 into the two percent-roll digits and a random value into the four duration and
        /// uses digits, so the copy gets new rolls while keeping the source's stats object. Charges
        /// and timestamps are not copied.
        /// </summary>
        public Artifact(Artifact artifact, Rarity rarity)
        {
            m_craftingType = artifact.m_craftingType;
            m_version = artifact.m_version;
            m_stats = artifact.m_stats;
            m_forcedRarity = rarity;
            if (artifact.IsSpecial())
                m_forcedType = artifact.GetArtifactType();
            m_hash = artifact.m_hash;
            m_artifactType = artifact.m_artifactType;
            m_hash = Craft.ReplaceHex(m_hash, 0, 10, 2);
            m_hash = Craft.ReplaceHex(m_hash, UnityEngine.Random.Range(0, 0xffff), 12, 4);
        }

        /// <summary>
        /// Runs right after a hash is assigned. Specials get their id wrapped into range and are
        /// checked against the storage for duplicates; all other artifacts get a type from the hash
        /// when needed and a stats entry.
        /// </summary>
        private void ProcessNewItem(ArtifactStorage storage)
        {
            FixSerializedNewArtifact();

            if (IsSpecial())
            {
                // Version 1 counts all specials and later versions only those of this type,
                // matching the lookups in GetSpecialID. An id at or past the count wraps modulo
                // it: id 13 with 5 specials becomes 3.
                int specialItemsCount = WorldStats.GetInstance().GetArtifactSpecialCount();
                if (m_version > 1)
                    specialItemsCount = WorldStats.GetInstance().GetArtifactSpecialCountByType((Type)m_artifactType);
                if ((int)IdNumber >= specialItemsCount)
                    m_hash = Craft.ReplaceHex(m_hash, (int)IdNumber % specialItemsCount, 8, 4);

                // When another stored special already has the same special id, the seven
                // rarity-roll digits are set to 0, which changes what GetRarity computes for this
                // artifact.
                int specialId = GetSpecialID();
                if (storage != null)
                    foreach (Artifact artifact in storage)
                        if (artifact != this && artifact.IsSpecial() && artifact.GetSpecialID() == specialId)
                            m_hash = Craft.ReplaceHex(m_hash, 0, 0, 7);
            }
 
            // This is a fresh check, not an else, so an artifact whose rarity digits were just
            // zeroed is evaluated again and receives stats here if it is no longer special.
            if (!IsSpecial())
            {
                if (m_version > 1 &&
                    m_artifactType < 0)
                    m_artifactType = (int)GetTypeFromHash();

                List<ArtifactStats> availableStats = WorldStats.GetInstance().GetArtifactStats(GetArtifactType(), GetRarity(), Version);
                // An out-of-range stats index is scaled into the table and written back into the
                // two digits StatsNumber reads: 200 with 5 entries gives (200 / 255) * 5 = 3.92,
                // truncated to 3.
                if (StatsNumber >= availableStats.Count)
                    m_hash = Craft.ReplaceHex(m_hash, (int)(((float)StatsNumber / 0xff) * availableStats.Count) % availableStats.Count, 8, 2);

                m_stats = availableStats[(int)StatsNumber];
            }
        }

        /// <summary>
        /// Swaps the sentinel hash for a fixed hash chosen by crafting type, so a placeholder that
        /// reaches processing becomes a concrete artifact instead of staying new.
        /// </summary>
        public void FixSerializedNewArtifact()
        {
            if (IsNew())
                if (m_craftingType == Craft.CraftingType.BasicArtifact)
                    m_hash = "EF1CEAA40213C1AD";
                else
                    m_hash = "31F431DC0090C4AC";
        }

        public int Version { get { return m_version; } }
        public string Hash { get { return m_hash; } }
        public Craft.CraftingType CraftingType { get { return m_craftingType; } }

        public int StorageID
        {
            get { return m_storageId; }
            set { m_storageId = value; }
        }

        /// <summary>
        /// Hash layout: characters 0-6 are the rarity roll (0-2 also give the prefix, 3-5 the
        /// suffix, 6-7 the name index), 7 is the type digit, 8-11 the special id (8-9 also the
        /// stats index), 10-11 the percent roll, 12-13 the duration roll and 14-15 the uses roll.
        /// The spans overlap, so rewriting one part can change another.
        /// </summary>
        protected double PercentRoll { get { return Craft.GetRollFromHex(m_hash.Substring(10, 2)); } }
        protected double DurationRoll { get { return Craft.GetRollFromHex(m_hash.Substring(12, 2)); } }
        protected double UsesRoll { get { return Craft.GetRollFromHex(m_hash.Substring(14, 2)); } }

        protected double RarityRoll { get { return Craft.GetRollFromHex(m_hash.Substring(0, 7)); } }
        protected uint TypeNumber { get { return Craft.GetNumberFromHex(m_hash.Substring(7, 1)); } }
        protected uint IdNumber { get { return Craft.GetNumberFromHex(m_hash.Substring(8, 4)); } }
        protected uint StatsNumber { get { return Craft.GetNumberFromHex(m_hash.Substring(8, 2)); } }
        protected uint PrefixNumber { get { return (Craft.GetNumberFromHex(m_hash.Substring(0, 3))) % PREFIX_COUNT + 1; } }
        protected uint SufixNumber { get { return (Craft.GetNumberFromHex(m_hash.Substring(3, 3))) % SUFIX_COUNT + 1; } }
        protected uint NameNumber { get { return (Craft.GetNumberFromHex(m_hash.Substring(6, 2))) % NAME_COUNT + 1; } }

        public static void AcknlowledgeVersion(int version)
        {
            if (version > Artifact.CurrentVersion)
                Artifact.CurrentVersion = version;
        }

        /// <summary>
        /// Fills the first placeholder in storage with the given hash, swaps it for its typed copy
        /// under the same storage ID and returns that copy; returns null when the storage holds no
        /// placeholder.
        /// </summary>
        public static Artifact GenerateFromHash(string hash, ArtifactStorage artifacts)
        {
            foreach (Artifact artifact in artifacts)
            {
                if (artifact.m_hash == "<N3w173M<")
                {
                    // SetHash must come before GetCopy, because the copy's type and stats are read
                    // from the new hash.
                    artifact.SetHash(hash, artifacts);

                    var newArtifact = artifact.GetCopy();
                    artifacts.Replace(artifact, newArtifact);

                    return newArtifact;
                }
            }

            return null;
        }

        public void SetHash(string hash, ArtifactStorage storage)
        {
            m_hash = hash;
            ProcessNewItem(storage);
        }

        /// <summary>
        /// Returns null when the type is none of the four enum values.
        /// </summary>
        public Artifact GetCopy()
        {
            Artifact artifact = null;
            switch (GetArtifactType())
            {
                case Type.Production: artifact = new ProductionArtifact(this); break;
                case Type.Loot: artifact = new LootArtifact(this); break;
                case Type.Acceleration: artifact = new AccelerationArtifact(this); break;
                case Type.Battle: artifact = new BattleArtifact(this); break;
            }

            return artifact;
        }

        /// <summary>
        /// The single type digit modulo the number of types: digit 9 gives 9 % 4 = 1, Loot.
        /// </summary>
        public Type GetTypeFromHash()
        {
            return (Type)((int)TypeNumber % Enum.GetNames(typeof(Type)).Length);
        }

        /// <summary>
        /// A forced type wins, then version 1 derives the type from special stats or the hash, and
        /// later versions return the stored field. BattleArtifact overrides this to always return
        /// Battle.
        /// </summary>
        public virtual Type GetArtifactType()
        {
            if (m_forcedType != null)
                return (Type)m_forcedType;

            if (m_version == 1)
            {
                if (IsSpecial())
                    return WorldStats.GetInstance().GetArtifactSpecialStats((int)IdNumber).GetArtifactType();

                return GetTypeFromHash();
            }

            return (Type)m_artifactType;
        }

        /// <summary>
        /// Unless forced, WorldStats maps the seven-digit roll to a rarity for this crafting type
        /// and version, so every IsSpecial call recomputes it.
        /// </summary>
        public Rarity GetRarity()
        {
            if (m_forcedRarity != null)
                return (Rarity)m_forcedRarity;

            return WorldStats.GetInstance().GetArtifactRarityFromARoll((float)RarityRoll, m_craftingType, m_version);
        }

        /// <summary>
        /// -1 for non-special artifacts. Version 1 looks specials up by IdNumber alone, later
        /// versions by type and IdNumber.
        /// </summary>
        public int GetSpecialID()
        {
            if (!IsSpecial())
                return -1;
            if (m_version == 1)
                return WorldStats.GetInstance().GetArtifactSpecialStats((int)IdNumber).GetSpecialID();
            else
                return WorldStats.GetInstance().GetArtifactSpecialStats(GetArtifactType(), (int)IdNumber).GetSpecialID();
        }

        /// <summary>
        /// Specials use their cooldown as the duration. Otherwise the stats duration for
        /// DurationRoll is snapped to a multiple of five minutes (300000 ms).
        /// </summary>
        public long GetDuration()
        {
            if (IsSpecial())
            {
                if (m_version == 1)
                    return WorldStats.GetInstance().GetArtifactSpecialStats((int)IdNumber).GetCooldown();
                else
                    return WorldStats.GetInstance().GetArtifactSpecialStats(GetArtifactType(), (int)IdNumber).GetCooldown();
            }

            long five_min = 1000 * 60 * 5;
            return Mathf.RoundToInt(m_stats.GetDuration(DurationRoll) / five_min) * five_min;
        }
        /// <summary>
        /// Specials return a fixed value here and in GetMaxUses and never spend charges, so
        /// RemoveUsedArtifacts never drops them for running out of uses.
        /// </summary>
        public int GetUsesLeft()
        {
            if (IsSpecial())
                return 9001;

            return GetMaxUses() - m_chargesUsed;
        }

        public int GetMaxUses()
        {
            if (IsSpecial())
                return 9001;

            return m_stats.GetMaxUses(UsesRoll);
        }

        public bool IsSpecial()
        {
            return GetRarity() == Rarity.Special;
        }

        public bool IsNew()
        {
            return m_hash == "<N3w173M<";
        }

        /// <summary>
        /// Uncommon gets only a prefix, Rare only a suffix, Legendary both and Special neither;
        /// each placeholder key maps to a localisation tag for its M, F or N variant, or to an
        /// empty string when that part is absent. Normal artifacts build the construction tag from
        /// the English text of the type and name key, while specials use the name from their
        /// special stats.
        /// </summary>
        public EnchantedString GetName()
        {
            Rarity rarity = GetRarity();
            Type type = GetArtifactType();

            bool hasPrefix = rarity == Rarity.Uncommon || rarity == Rarity.Legendary;
            bool hasSufix = rarity == Rarity.Rare || rarity == Rarity.Legendary;

            var enchantDictionary = new Dictionary<string, string>()
            {
                { "$Adj_M", hasPrefix ? "{Adj_" + PrefixNumber + "_M}" : string.Empty },
                { "$Adj_F", hasPrefix ? "{Adj_" + PrefixNumber + "_F}" : string.Empty },
                { "$Adj_N", hasPrefix ? "{Adj_" + PrefixNumber + "_N}" : string.Empty },

                { "$Adv_M", hasSufix ? "{Adv_" + SufixNumber + "_M}" : string.Empty },
                { "$Adv_F", hasSufix ? "{Adv_" + SufixNumber + "_F}" : string.Empty },
                { "$Adv_N", hasSufix ? "{Adv_" + SufixNumber + "_N}" : string.Empty }
            };
            var name = LanguageDictionary.Instance.GetText("Artifact_" + type.ToString() + "_" + NameNumber, Language.English);
            var constructionName = IsSpecial() ? 
                (m_version == 1 ? 
                WorldStats.GetInstance().GetArtifactSpecialStats((int)IdNumber).GetName() : 
                WorldStats.GetInstance().GetArtifactSpecialStats((Artifact.Type)m_artifactType, (int)IdNumber).GetName()) : "{artifact_construction_" + name + "}";
            return new EnchantedString(constructionName, enchantDictionary); 
        }

        public string GetDescription()
        {
            if (IsSpecial())
                if (m_version == 1)
                    return WorldStats.GetInstance().GetArtifactSpecialStats((int)IdNumber).GetDescription();
                else
                    return WorldStats.GetInstance().GetArtifactSpecialStats((Artifact.Type)m_artifactType, (int)IdNumber).GetDescription();
            return GetNonSpecialDescription();
        }

        /// <summary>
        /// Fallback that shows the raw rolls; BattleArtifact overrides it with player-facing text.
        /// </summary>
        protected virtual string GetNonSpecialDescription()
        {
            return "PercentRoll = " + PercentRoll + "$nlDurationRoll = " + DurationRoll + "$nlUsesRoll = " + UsesRoll;
        }

        /// <summary>
        /// Specials get no tags; other artifacts get the values that fill the placeholders in their
        /// non-special description.
        /// </summary>
        public Dictionary<string, string> GetDescriptionTags()
        {
            if (IsSpecial())
                return new Dictionary<string, string>();

            return GetNonSpecialDescriptionTags();
        }

        protected virtual Dictionary<string, string> GetNonSpecialDescriptionTags()
        {
            return new Dictionary<string, string>();
        }

        /// <summary>
        /// Adds two hex digits of the hash and scales the sum by range / 32: element 7 reads
        /// character 10 + 7 % 6 = 11 twice, and with that digit 8 and range 10 the result is 16 *
        /// 10 / 32 = 5.
        /// </summary>
        public int GetVisual(int element, int range)
        {
            int h1 = Convert.ToInt32(m_hash.Substring(10 + element % 6, 1), 16);
            int h2 = Convert.ToInt32(m_hash.Substring(10 + element / 6, 1), 16);
            return (h1 + h2) * range / 32;
        }

        /// <summary>
        /// The percent roll times the stage count, truncated: a roll of 0.6 with 5 stages gives
        /// stage 3.
        /// </summary>
        public int GetEffectStage(int stagesCount)
        {
            return (int)(PercentRoll * stagesCount);
        }

        /// <summary>
        /// Takes the first key of the effects dictionary for this percent roll; an empty dictionary
        /// makes the list index throw.
        /// </summary>
        public int GetFirstEffectType()
        {
            var effect = m_stats.GetEffects(PercentRoll);
            return new List<int>(effect.Keys)[0];
        }
        
        /// <summary>
        /// Clamped at zero once the expiration has passed.
        /// </summary>
        public long GetRemainingTime(long timeNow) { return (long)Mathf.Max(0, m_expirationTime - timeNow); }
        public long GetExpirationTimeMillis() { return m_expirationTime; }
        public long GetActivationTimeMillis() { return m_activationTime; }

        /// <summary>
        /// Specials also get an expiration, and IsOnCooldown reads it as the cooldown end; only
        /// normal artifacts use up a charge.
        /// </summary>
        public void Activate(long timeNow)
        {
            m_activationTime = timeNow;
            m_expirationTime = timeNow + GetDuration();
            if (!IsSpecial())
                m_chargesUsed++;
        }

        /// <summary>
        /// Specials keep their expiration here, so their cooldown keeps running.
        /// </summary>
        public void Deactivate(long timeNow)
        {
            if (!IsSpecial())
            {
                m_expirationTime = timeNow;
            }
        }

        /// <summary>
        /// Sets the expiration whatever the rarity, so a manual deactivation also ends a special's
        /// cooldown; the following Deactivate call changes nothing more.
        /// </summary>
        public void ManualDeactivate(long timeNow)
        {
            m_expirationTime = timeNow;
            Deactivate(timeNow);
        }

        /// <summary>
        /// The same timestamp means "active" for normal artifacts and "on cooldown" for specials.
        /// </summary>
        public bool IsActive(long timeNow) { return !IsSpecial() && timeNow < m_expirationTime; }
        public bool IsOnCooldown(long timeNow) { return IsSpecial() && timeNow < m_expirationTime; }

        /// <summary>
        /// Record layout: version, the type for version 2 and later, hash, crafting type,
        /// activation seconds, expiration seconds, charges used and storage ID, each followed by
        /// the separator. Times are divided by 1000, so 1234567 ms is written as 1234 and read back
        /// as 1234000.
        /// </summary>
        public void SerializeToString(StringBuilder output)
        {
            output.Append(m_version.ToString());
            output.Append(Artifact.Separator);

            switch (m_version)
            {
                case 1:
                    SerializeHashV01(output);
                    break;
                default:
                    SerializeHashV02(output);
                    break;
            }
            output.Append(((int)m_craftingType).ToString());
            output.Append(Artifact.Separator);

            output.Append((m_activationTime / 1000).ToString());
            output.Append(Artifact.Separator);

            output.Append((m_expirationTime / 1000).ToString());
            output.Append(Artifact.Separator);

            output.Append(m_chargesUsed.ToString());
            output.Append(Artifact.Separator);

            output.Append(m_storageId.ToString());
            output.Append(Artifact.Separator);
        }

        private void SerializeHashV01(StringBuilder output)
        {
            output.Append(m_hash.ToString());
            output.Append(Artifact.Separator);
        }

        private void SerializeHashV02(StringBuilder output)
        {
            // A basic artifact that is not a placeholder gets its stored type realigned to the
            // hash's type digit before writing, the same rule FromString applies on load.
            if(m_hash != "<N3w173M<" && m_craftingType == Craft.CraftingType.BasicArtifact && m_artifactType != (int)GetTypeFromHash())
                m_artifactType = (int)GetTypeFromHash();
            
            output.Append(m_artifactType.ToString());
            output.Append(Artifact.Separator);

            output.Append(m_hash.ToString());
            output.Append(Artifact.Separator);
        }

        /// <summary>
        /// Parses one record from SerializeToString. A temporary Artifact built with the storage
        /// runs ProcessNewItem, which may rewrite the hash; its hash and resolved type then go onto
        /// a new subclass instance. Returns null when no subclass matches the type.
        /// </summary>
        public static Artifact FromString(String data, ArtifactStorage storage)
        {
            String[] lines = data.Split(Artifact.Separator[0]);

            int fieldIndex = 0;

            Type? forcedType = null;
            int version = Int32.Parse(lines[fieldIndex++]);
            Artifact artifact = null;
            // Version 1 records have no type field, so every later index shifts by one.
            if (version > 1)
                forcedType = (Type)Int32.Parse(lines[fieldIndex++]);
            
            string hash = lines[fieldIndex++];
            Craft.CraftingType craftingType = (Craft.CraftingType)Int32.Parse(lines[fieldIndex++]);

            Artifact hashArtifact = new Artifact(hash, craftingType, storage, version, forcedType);

            // A missing or -1 type falls back to what the temporary artifact resolves.
            if (forcedType == null || forcedType == (Artifact.Type)(-1))
                forcedType = hashArtifact.GetArtifactType();
            
            if (hashArtifact.Hash != "<N3w173M<" && 
                craftingType == Craft.CraftingType.BasicArtifact && 
                forcedType != hashArtifact.GetTypeFromHash())
                forcedType = hashArtifact.GetTypeFromHash();

            switch (forcedType)
            {
                case Type.Production: artifact = new ProductionArtifact(); break;
                case Type.Loot: artifact = new LootArtifact(); break;
                case Type.Acceleration: artifact = new AccelerationArtifact(); break;
                case Type.Battle: artifact = new BattleArtifact(); break;
            }
            if (artifact == null)
                return null;
            
            Type type = (Type)forcedType;
            artifact.m_version = version;
            artifact.m_artifactType = (int)type;
            artifact.m_hash = hashArtifact.m_hash; 
            artifact.m_craftingType = craftingType;
            // Stored as seconds, scaled back to milliseconds.
            artifact.m_activationTime = WorldStats.ParseLong(lines[fieldIndex++]) * 1000;
            artifact.m_expirationTime = WorldStats.ParseLong(lines[fieldIndex++]) * 1000;
            artifact.m_chargesUsed = Int32.Parse(lines[fieldIndex++]);
            artifact.m_storageId = Int32.Parse(lines[fieldIndex++]);
            // Stats are looked up here because the parameterless subclass constructors leave
            // m_stats unset.
            if (!artifact.IsSpecial())
                artifact.m_stats = WorldStats.GetInstance().GetArtifactStats(type, artifact.GetRarity(), artifact.Version)[(int)artifact.StatsNumber];

            return artifact;
        }
        public override string ToString()
        {
            return "Artifact HASH=" + m_hash + " (V" + m_version +") type=" + GetArtifactType() +  " StorageID=" + m_storageId + " ( " + GetUsesLeft() + " uses left )";
        }
    }
}
