/*
 * Reads an artifact's acceleration effects from its stats and turns them into description text and
 * shortened time displays. Each effect is looked up by its AccType value and the artifact's
 * PercentRoll. GetTimeModifier and GetExperienceBonus are the lookups that the description, tag
 * and time-text methods build on. Each returns the effect rounded to two decimals, or 0 when the
 * stats or the effect are absent. GetTimeText is static, so callers can pass a null artifact and
 * still get the plain time string.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace SOLNOZO.Model
{
	public class AccelerationArtifact : Artifact
	{
		/// <summary>
		/// The numeric values are cast to int and passed to TryGetEffect as effect indices.
		/// </summary>
		public enum AccType
		{
			Build = 0,
			Upgrade = 1,
			HeroXP = 2
		}
		
		public AccelerationArtifact() : base()
		{
		}
		
		public AccelerationArtifact(Artifact artifact) : base (artifact)
		{
		}
	
		/// <summary>
		/// Rounds to two decimals, so an effect of 0.2549 gives 0.25. A result of 0 means no
		/// effect, and the description methods treat it as absent.
		/// </summary>
		public float GetTimeModifier(AccType accType)
		{
			float modifier;
			if(m_stats != null && m_stats.TryGetEffect((int)accType, this.PercentRoll, out modifier)) 
			{
				return (float)Math.Round(modifier, 2);
			}
			return 0;
		}

		/// <summary>
		/// Same lookup as GetTimeModifier(AccType.HeroXP).
		/// </summary>
		public float GetExperienceBonus()
		{
			float bonus;
			if(m_stats != null && m_stats.TryGetEffect((int)AccType.HeroXP, this.PercentRoll, out bonus)) 
			{
				return (float)Math.Round(bonus, 2);
			}
			return 0;
		}
		
		public override Artifact.Type GetArtifactType()
		{
			return Artifact.Type.Acceleration;
		}

		protected override string GetNonSpecialDescription()
		{
			string oss = string.Empty;
			float buildModifier = GetTimeModifier(AccType.Build);
			float upgradeModifier = GetTimeModifier(AccType.Upgrade);
			float heroXPBonus = GetExperienceBonus();
			// prev records whether an entry has already been written, so "$nl" goes only between
			// entries and never leads the string. Only positive bonuses appear.
			bool prev = false;
			if (buildModifier > 0)
			{
				oss += " {artifact_desc_acceleration_build}";
				prev = true;
			}
			if (upgradeModifier > 0)
			{
				if (prev)
				{
					oss += "$nl";
					prev = false;
				}
				oss += " {artifact_desc_acceleration_upgrade}";
				prev = true;
			}
			if (heroXPBonus > 0)
			{
				if (prev)
				{
					oss += "$nl";
				}
				oss += " {artifact_desc_acceleration_heroxp}";
			}
			return oss;
		}
		
		protected override Dictionary<string, string> GetNonSpecialDescriptionTags()
		{
			// Fractions become whole percentages, so 0.25 becomes 25.
			int buildPercentage = Mathf.RoundToInt(GetTimeModifier(AccType.Build) * 100f);
			int upgradePercentage = Mathf.RoundToInt(GetTimeModifier(AccType.Upgrade) * 100f);
			int heroXPPercentage = Mathf.RoundToInt(GetExperienceBonus() * 100f);

			// GetDuration is divided by 1000 and passed on as seconds. A duration of 3,600,000
			// with a 0.25 build modifier gives 900 seconds.
			float buildTimeBonus = GetDuration() / 1000f * (float)Math.Round(GetTimeModifier(AccType.Build), 2);
			float upgradeTimeBonus = GetDuration() / 1000f * (float)Math.Round(GetTimeModifier(AccType.Upgrade), 2);


			Dictionary<string, string> tags = new Dictionary<string, string>();
			tags.Add("$build", TEXT_COLOR.ToString() + buildPercentage.ToString() + "%" + "[#]");
			tags.Add("$upgrade", TEXT_COLOR.ToString() + upgradePercentage.ToString() + "%" + "[#]");
			tags.Add("$heroxp", TEXT_COLOR.ToString() + heroXPPercentage.ToString() + "%" + "[#]");
			
			tags.Add("$timeBuild", TEXT_COLOR.ToString() + WorldStats.ConvertSecondsToString(Mathf.RoundToInt(buildTimeBonus)) + "[#]");
			tags.Add("$timeUpgrade", TEXT_COLOR.ToString() + WorldStats.ConvertSecondsToString(Mathf.RoundToInt(upgradeTimeBonus)) + "[#]");
			return tags;
		}

		public static string GetTimeText(AccType accType, AccelerationArtifact artifact, int totalSeconds)
		{
			if(artifact == null || totalSeconds == 0 || artifact.m_stats == null)
				return WorldStats.ConvertSecondsToString(totalSeconds);
			float modifier;
			if(artifact.m_stats.TryGetEffect((int)accType, artifact.PercentRoll, out modifier))
			{	
				// m/(1+m) is the share of a span saved when it runs at 1+m times the normal rate,
				// so m = 0.25 gives 0.2.
				float fixedModifier = modifier / (1 + modifier);
				// Only the part of the wait before the artifact expires is shortened. With 1000 s
				// total, 600 s of artifact time left and 0.2, the saving is 120 s and the display
				// shows 880 s.
				float nonModifierTime = Mathf.Min((artifact.GetExpirationTimeMillis() - GameManager.GetTimeNowInMiliseconds()) / 1000f, totalSeconds) * (float)Math.Round(fixedModifier, 2);
				int newTime = Mathf.Max(Mathf.RoundToInt(totalSeconds - nonModifierTime), 0);
				// The color prefix is added only on this adjusted path; the other paths return the
				// plain string.
				return  TEXT_COLOR.ToString() + WorldStats.ConvertSecondsToString(newTime);
			}	
			return WorldStats.ConvertSecondsToString(totalSeconds);
		}
	}
}
