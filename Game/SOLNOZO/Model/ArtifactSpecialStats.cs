/*
 * Loads special artifact records, each holding an ID, an artifact type and a cooldown, from a
 * tab-separated table in one of two shapes: LoadV01 keys them by special ID, and LoadV02 groups
 * them by artifact type. Both skip the header row and rows with fewer than three fields. Both
 * resolve the type text through ArtifactStats.TYPE_ALIASES and store the cooldown as milliseconds
 * in a LongProtected. The getters return the ID, the type, the cooldown and the braced name and
 * description keys built from the ID.
 */
using DalviVan.SecureTypes;
using System;
using System.Collections.Generic;
using SOLNOZO.Helpers;
using UnityEngine;

namespace SOLNOZO.Model
{
    public class ArtifactSpecialStats
    {
        public struct Part
        {
            public int frame;
            public int color;
        }

        public enum Type
        {
            LeprechaunBucket,
            AbsynthFairy,
            CTAPigators,
            CTARocketTortoise,
            CTADrekis,
            CTABonecrushers,
            Illuminati,
            PhilosophersStone,
            Necronomicon,
            EngineersBox,
            StatueOfLiberty,
            LockNLoad,
            EngineeringForDummies,
            LumberjacksLog,
            GiantsStomp,
            PandoraBox,
        }

        private int m_id;
        private Artifact.Type m_type;
        /// <summary>
        /// The cooldown in milliseconds, converted from an hour count in the table.
        /// </summary>
        private LongProtected m_cooldown;

        protected Part[] m_parts;

        public ArtifactSpecialStats()
        {

        }

        /// <summary>
        /// Builds a braced key from the ID, e.g. ID 3 gives {Artifact_Special_3}; GetDescription
        /// follows the same pattern.
        /// </summary>
        public string GetName()
        {
            return "{Artifact_Special_" + m_id + "}";
        }

        public string GetDescription()
        {
            return "{Artifact_Special_Desc_" + m_id + "}";
        }

        public int GetSpecialID()
        {
            return m_id;
        }

        public long GetCooldown()
        {
            return m_cooldown.Get();
        }

        public Artifact.Type GetArtifactType()
        {
            return m_type;
        }

        public Part[] GetParts()
        {
            return m_parts;
        }

        public static Dictionary<int, ArtifactSpecialStats> LoadFromResourceV01(string path)
        {
            TextAsset data = Resources.Load(path) as TextAsset;

            return LoadV01(data.text);
        }

        public static Dictionary<Artifact.Type, List<ArtifactSpecialStats>> LoadFromResourceV02(string path)
        {
            TextAsset data = Resources.Load(path) as TextAsset;

            return LoadV02(data.text);
        }

        public static Dictionary<int, ArtifactSpecialStats> LoadV01(string data)
        {
            Dictionary<int, ArtifactSpecialStats> dataList = new Dictionary<int, ArtifactSpecialStats>();

            string[] dataArr = data.Split('\n');

            for (int i = 1; i < dataArr.Length; ++i)
            {
                string[] stats = dataArr[i].Split('\t');

                if (stats != null && stats.Length > 2)
                {
                    ArtifactSpecialStats spec = new ArtifactSpecialStats();
                    int statsIndex = 0;

                    spec.m_id = int.Parse(stats[statsIndex++]);

                    // An unknown alias is logged, and TryGetValue leaves m_type at the enum's
                    // default value, so the row is still kept.
                    if (!ArtifactStats.TYPE_ALIASES.TryGetValue(stats[statsIndex++], out spec.m_type))
                    {
                        Debug.LogError("ArtifactSpecialStats: Unknown type: " + stats[statsIndex-1] + ", ID=" + spec.m_id);
                    }

                    // The table value is in hours, and multiplying by 3,600,000 gives
                    // milliseconds, e.g. 24 becomes 86,400,000.
                    spec.m_cooldown = new LongProtected(WorldStats.ParseLong(stats[statsIndex++]) * 3600000L);
                    // Dictionary.Add throws on a repeated special ID.
                    dataList.Add(spec.m_id, spec);
                }
            }

            return dataList;
        }

        public static Dictionary<Artifact.Type, List<ArtifactSpecialStats>> LoadV02(string data)
        {
            Dictionary<Artifact.Type, List<ArtifactSpecialStats>> dataList = new Dictionary<Artifact.Type, List<ArtifactSpecialStats>>();

            // Creates a list for each index from 0 to n-1 cast to Artifact.Type, so the Add below
            // finds a list for every member as long as the enum values run from 0 without gaps.
            for (int i = 0; i < Enum.GetNames(typeof(Artifact.Type)).Length; ++i)
            {
                dataList.Add((Artifact.Type)i, new List<ArtifactSpecialStats>());
            }

            string[] dataArr = data.Split('\n');

            for (int i = 1; i < dataArr.Length; ++i)
            {
                string[] stats = dataArr[i].Split('\t');

                if (stats != null && stats.Length > 2)
                {
                    ArtifactSpecialStats spec = new ArtifactSpecialStats();
                    int statsIndex = 0;

                    spec.m_id = int.Parse(stats[statsIndex++]);

                    if (!ArtifactStats.TYPE_ALIASES.TryGetValue(stats[statsIndex++], out spec.m_type))
                    {
                        Debug.LogError("ArtifactSpecialStats: Unknown type: " + stats[statsIndex - 1] + ", ID=" + spec.m_id);
                    }

                    spec.m_cooldown = new LongProtected(WorldStats.ParseLong(stats[statsIndex++]) * 3600000L);

                    // Rows of one type keep their file order, and a row with an unknown alias goes
                    // under the default type.
                    dataList[spec.m_type].Add(spec);
                }
            }

            return dataList;
        }
    }
}
