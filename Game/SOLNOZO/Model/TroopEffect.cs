/*
 * One timed status effect on a troop, with time counted in frames. The constructor sets a duration
 * by effect type, and SetDuration can replace it. Activate stamps the start frame. IsActive with
 * updateIfNeeded switches the effect off once more than durationInFrames frames have passed since
 * that stamp. The argument-free IsActive only reports the stored flag and never expires the
 * effect, so it stays true until a frame-aware check or Deactivate runs.
 */
using System;
using UnityEngine;

namespace SOLNOZO.Model
{
  public class TroopEffect
  {
    /// <summary>
    /// int.MaxValue frames, used for effects that do not expire on their own.
    /// </summary>
    private const int infinite = int.MaxValue;

    private TroopEffectType type;
    private bool active;
    
    public TroopEffect(TroopEffectType type)
    {
      this.type = type;
      active = false;
      Initialize();
    }

    private void Initialize()
    {
      // Types whose case only breaks keep durationInFrames at its default of 0. Unless SetDuration
      // is called, they stay active only during their activation frame.
      switch(type)
      {
        case TroopEffectType.Freeze:
          durationInFrames = WorldStats.FRAME_NUMBER_FOR_3000MS;
          break;
        case TroopEffectType.Slow:
          break;
        case TroopEffectType.OnFire:
          durationInFrames = WorldStats.FRAME_NUMBER_FOR_10000MS;
          break;
        case TroopEffectType.Encourage:
          durationInFrames = WorldStats.FRAME_NUMBER_FOR_3000MS;
          break;
        case TroopEffectType.Roar:
          break;
        case TroopEffectType.Enforce:
          durationInFrames = WorldStats.FRAME_NUMBER_FOR_3000MS;
          break;
        case TroopEffectType.BloodRage:
          break;
        case TroopEffectType.AncientMist:
          break;
        case TroopEffectType.AncientMistBlink:
          durationInFrames = WorldStats.FRAME_NUMBER_FOR_400MS;
          break;
        case TroopEffectType.DvergarBuff:
          durationInFrames = WorldStats.FRAME_NUMBER_FOR_4000MS;
          break;
        case TroopEffectType.RadiationProtection:
          break;
        case TroopEffectType.PoisonCloud:
          break;
        case TroopEffectType.ChronoTriggered:
          break;
        case TroopEffectType.Reflection:
          break;
        case TroopEffectType.Immobilize:
        case TroopEffectType.Invisible:
        case TroopEffectType.Berserk:
        case TroopEffectType.Radiation:
        case TroopEffectType.HealthRegen:
        case TroopEffectType.MinersTunnel:
        case TroopEffectType.ArtifactAttackSpeed:
        case TroopEffectType.ArtifactDamage:
        case TroopEffectType.ArtifactWalkSpeed:
        case TroopEffectType.GuildFightHard:
        case TroopEffectType.GuildFightMaster:
        case TroopEffectType.GuildQuestDamage:
        // Every listed type, and any type not named, gets the unlimited duration.
        default:
          durationInFrames = infinite;
          break;
      }
    }
    
    /// <summary>
    /// Activate the effect from the current frame number
    /// If IsActive, this function may fail, You can bypass this test using the forceActivation parameter
    /// </summary>
    /// <param name="currentFrameNumber"></param>
    /// <returns>
    /// Boolean => True if the effect is activated, false otherwise
    /// </returns>
    public bool Activate(long currentFrameNumber, bool forceActivation = false)
    {
      // The updating check lets an expired effect be restarted. An effect that is still running
      // keeps its original start frame unless forceActivation is set.
      if(!IsActive(currentFrameNumber, true) || forceActivation)
      {
        timestampInFrames = currentFrameNumber;
        active = true;
        
        return true;
      }
      return false;
    }

    public void Deactivate()
    {
      active = false;
    }

    /// <summary>
    /// Test if the effect is currently active
    /// </summary>
    /// <param name="currentFrameNumber"></param>
    /// <returns>
    /// Boolean => True if the effect is activated, false otherwise
    /// </returns>
    public bool IsActive(long currentFrameNumber, bool updateIfNeeded)
    {
      if(active)
      {
        if(updateIfNeeded)
        {
          // The comparison is strict, so the effect covers durationInFrames + 1 frames. For
          // example, start 100 with duration 90 stays active through frame 190 and switches off at
          // 191.
          if(currentFrameNumber - timestampInFrames > durationInFrames)
          {
            active = false;
          }
          else
          {
            active = true;
          }
        }
      }
      return active;
    }

    public bool IsActive()
    {
      return active;
    }

    /// <summary>
    /// The start frame is unchanged, so a running effect is lengthened or shortened relative to
    /// when it began.
    /// </summary>
    public void SetDuration(long durationInFrames)
    {
      this.durationInFrames = durationInFrames;
    }
    
    private long timestampInFrames;
    /// <summary>
    /// The setter moves the start frame without touching the active flag.
    /// </summary>
    public long TimestampInFrames
    {
      get
      {
        return timestampInFrames;
      }
      set
      {
        timestampInFrames = value;
      }
    }

    private long durationInFrames;
  }
}
