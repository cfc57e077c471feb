/*
 * Holds up to 24 artifacts together with four active slots, one per artifact type, each holding
 * the storage ID of the artifact active for that type or -1. Most read methods first prune
 * exhausted artifacts, so reading the storage can shrink its list. Activation and deactivation go
 * through this class so the player's effects are applied and removed together with the slot
 * change. SerializeToString and FromString write and read a star-separated record that embeds each
 * artifact's colon-separated record.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;

namespace SOLNOZO.Model
{
    public class ArtifactStorage : IEnumerable
    {
        public const int MAX_ARTIFACTS = 24;
        private List<Artifact> m_artifacts;
        /// <summary>
        /// Indexed by (int)Artifact.Type; each entry is a StorageID or -1.
        /// </summary>
        private int[] m_activeArtifacts = new int[4];
        /// <summary>
        /// Last issued storage ID; Add pre-increments it, so IDs start at 0 and are not reused
        /// after removals.
        /// </summary>
        private int m_lastArtifactId = -1;

        public ArtifactStorage()
        {
            InitArtifacts();
        }
        
        private void InitArtifacts()
        {
            m_lastArtifactId = -1;
            m_artifacts = new List<Artifact>();
            m_activeArtifacts = new int[4];
            for (int i = 0; i < m_activeArtifacts.Length; ++i)
                m_activeArtifacts[i] = -1;
        }

        public List<Artifact> GetList()
        {
            RemoveUsedArtifacts();
            return m_artifacts;
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not skip the following element. Only non-placeholder,
        /// non-special artifacts that are inactive and have no uses left are dropped, so an
        /// exhausted artifact whose timer is still running stays until it expires.
        /// </summary>
        private void RemoveUsedArtifacts()
        {
            long timeNow = GameManager.GetTimeNowInMiliseconds();
            for (int i = m_artifacts.Count -1; i >= 0; --i)
            {
                var artifact = m_artifacts[i];
                if (!artifact.IsNew() && 
                    !artifact.IsSpecial() &&
                    !artifact.IsActive(timeNow) && 
                    artifact.GetUsesLeft() < 1)
                    m_artifacts.RemoveAt(i);
            }
        }

        public void FixSerializedNewArtifacts()
        {
            for (int i = m_artifacts.Count - 1; i >= 0; --i)
                if (m_artifacts[i].IsNew())
                    m_artifacts.RemoveAt(i);
        }

        /// <summary>
        /// Needs both a slot reference and an unexpired timer; unlike most readers it does not
        /// prune first.
        /// </summary>
        public List<Artifact> GetActiveList(long timeMillis)
        {
            List<Artifact> actives = new List<Artifact>();
            foreach (Artifact artifact in m_artifacts)
                if (Array.IndexOf(m_activeArtifacts, artifact.StorageID) >= 0 && artifact.IsActive(timeMillis))
                    actives.Add(artifact);

            return actives;
        }

        /// <summary>
        /// Returns the first match. The typed getters below cast the result, so they rely on the
        /// artifact found being an instance of the subclass for that type.
        /// </summary>
        public Artifact GetActive(Artifact.Type type, long timeMillis)
        {
            if (m_artifacts == null)
                return null;

            foreach (Artifact artifact in m_artifacts)
                if (Array.IndexOf(m_activeArtifacts, artifact.StorageID) >= 0 && artifact.GetArtifactType() == type && artifact.IsActive(timeMillis))
                    return artifact;

            return null;
        }

        public ProductionArtifact GetActiveProduction()
        {
            return (ProductionArtifact)GetActive(Artifact.Type.Production, GameManager.GetTimeNowInMiliseconds());
        }

        public LootArtifact GetActiveLoot()
        {
            return (LootArtifact)GetActive(Artifact.Type.Loot, GameManager.GetTimeNowInMiliseconds());
        }

        public AccelerationArtifact GetActiveAcceleration()
        {
            return (AccelerationArtifact)GetActive(Artifact.Type.Acceleration, GameManager.GetTimeNowInMiliseconds());
        }

        public BattleArtifact GetActiveBattle()
        {
            return (BattleArtifact)GetActive(Artifact.Type.Battle, GameManager.GetTimeNowInMiliseconds());
        }

        public bool IsFull()
        {
            RemoveUsedArtifacts();
            return m_artifacts.Count >= MAX_ARTIFACTS;
        }

        public bool IsEmpty()
        {
            RemoveUsedArtifacts();
            return m_artifacts == null || m_artifacts.Count == 0;
        }

        public Artifact GetSpecific(int storageId)
        {
            RemoveUsedArtifacts();
            foreach (Artifact artifact in m_artifacts)
            {
                if (artifact.StorageID == storageId)
                    return artifact;
            }

            return null;
        }

        public Artifact GetFirst()
        {
            RemoveUsedArtifacts();
            if (m_artifacts.Count > 0)
                return m_artifacts[0];

            return null;
        }
        public Artifact GetLast()
        {
            RemoveUsedArtifacts();
            if (m_artifacts.Count > 0)
                return m_artifacts[m_artifacts.Count-1];
            
            return null;
        }

        public void Add(Artifact artifact)
        {
            // IDs stay unique only if every insertion other than Replace goes through here.
            artifact.StorageID = ++m_lastArtifactId;
            m_artifacts.Add(artifact);
        }

        /// <summary>
        /// The replacement takes over the old storage ID but is appended at the end, so list order
        /// changes; nothing happens when the old artifact is not stored.
        /// </summary>
        public void Replace(Artifact artifact, Artifact newArtifact)
        {
            if (m_artifacts.Contains(artifact))
            {
                m_artifacts.Remove(artifact);
                newArtifact.StorageID = artifact.StorageID;
                m_artifacts.Add(newArtifact);
            }
        }

        /// <summary>
        /// Only one artifact per type can be active: the one in that type's slot is manually
        /// deactivated first, which also removes its effects. A special still displaces the normal
        /// artifact of its type but is not itself recorded in the slot.
        /// </summary>
        public void Activate(Player parent, Artifact artifact)
        {
            if (m_activeArtifacts[(int)artifact.GetArtifactType()] != -1)
            {
                for (int i = m_artifacts.Count - 1; i >= 0; --i)
                {
                    if (m_artifacts[i].StorageID == m_activeArtifacts[(int)artifact.GetArtifactType()])
                    {
                        ManualDeactivate(parent, m_artifacts[i]);
                    }
                }
            }

            artifact.Activate(GameManager.GetTimeNowInMiliseconds());
            if (!artifact.IsSpecial())
                m_activeArtifacts[(int)artifact.GetArtifactType()] = artifact.StorageID;

            parent.ApplyArtifactEffects(artifact);
        }

        /// <summary>
        /// Acts only when this artifact is the one recorded in its type's slot. Returns true only
        /// when the artifact was also removed from the list because it had no uses left.
        /// </summary>
        public bool ManualDeactivate(Player parent, Artifact artifact)
        {
            if (m_activeArtifacts[(int)artifact.GetArtifactType()] == artifact.StorageID)
            {
                parent.RemoveArtifactEffects(artifact);
                artifact.ManualDeactivate(GameManager.GetTimeNowInMiliseconds());
                m_activeArtifacts[(int)artifact.GetArtifactType()] = -1;
                if (!artifact.IsSpecial() && artifact.GetUsesLeft() < 1 && !artifact.IsNew())
                    return m_artifacts.Remove(artifact);
            }

            return false;
        }

        /// <summary>
        /// When ManualDeactivate did not remove the artifact, for example because it was inactive
        /// or still had uses, it is removed directly; returns whether the list changed.
        /// </summary>
        public bool RemoveArtifact(Player parent, Artifact artifact)
        {
            bool result = ManualDeactivate(parent, artifact);
            if (!result && m_artifacts.Contains(artifact))
            {
                result = m_artifacts.Remove(artifact);
            }
            return result;
        }

        public void DeactivateAllArtifacts()
        {
        }

        /// <summary>
        /// When storage is full the bonus is not added, and nothing reports this.
        /// </summary>
        public void ClaimBonus(ArtifactBonus bonus)
        {
            if (!IsFull())
                Add(bonus.GetArtifact(this));
        }
        public IEnumerator GetEnumerator()
        {
            return m_artifacts.GetEnumerator();
        }

        /// <summary>
        /// Layout: last ID, count, each artifact record, then the four slot IDs, each followed by
        /// '*'; artifact records use ':' internally, so one split on '*' recovers each record.
        /// </summary>
        public void SerializeToString(StringBuilder output)
        {
            char ARTIFACT_SEPARATOR = '*';

            if (m_artifacts == null)
                InitArtifacts();


            output.Append(m_lastArtifactId.ToString());
            output.Append(ARTIFACT_SEPARATOR);

            // Pruning happens before the count is written, so the count matches the records that
            // follow.
            RemoveUsedArtifacts();
    
            output.Append(m_artifacts.Count.ToString());
            output.Append(ARTIFACT_SEPARATOR);

            foreach (Artifact artifact in m_artifacts)
            {
                artifact.SerializeToString(output);
                output.Append(ARTIFACT_SEPARATOR);
            }

            for (int i = 0; i < 4; ++i)
            {
                output.Append(m_activeArtifacts[i].ToString());
                output.Append(ARTIFACT_SEPARATOR);
            }
        }

        /// <summary>
        /// Each artifact is parsed while this storage already holds the ones loaded before it, so
        /// the duplicate-special check in ProcessNewItem only sees earlier records.
        /// </summary>
        public void FromString(String data)
        {
            char ARTIFACT_SEPARATOR = '*';

            String[] storages = data.Split(ARTIFACT_SEPARATOR);

            int fieldIndex = 0;

            m_lastArtifactId = Int32.Parse(storages[fieldIndex++]);

            int count = Int32.Parse(storages[fieldIndex++]);

            m_artifacts = new List<Artifact>();

            for (int i = 0; i < count; ++i)
            {
                    Artifact artifact = Artifact.FromString(storages[fieldIndex++], this);
                    m_artifacts.Add(artifact);
            }

            long currentTimeMillis = GameManager.GetTimeNowInMiliseconds();
            // A slot pointing at a non-placeholder artifact whose timer has run out is cleared; a
            // slot whose ID matches no loaded artifact keeps the value read.
            for (int i = 0; i < 4; ++i)
            {
                m_activeArtifacts[i] = Int32.Parse(storages[fieldIndex++]);
                if (m_activeArtifacts[i] == -1)
                    continue;

                for (int j = 0; j < count; ++j)
                    if (m_artifacts[j].StorageID == m_activeArtifacts[i])
                    {
                        if (!m_artifacts[j].IsNew() && !m_artifacts[j].IsActive(currentTimeMillis))
                            m_activeArtifacts[i] = -1;
                        break;
                    }
            }

            // The final prune runs after the slots were checked, so it drops exhausted artifacts
            // that were just unslotted.
            RemoveUsedArtifacts();
        }
    }
}
