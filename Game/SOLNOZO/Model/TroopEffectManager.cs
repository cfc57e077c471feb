/*
 * Tracks the status effects of one troop, with one TroopEffect slot per TroopEffectType value, and
 * turns the active set into gameplay multipliers and visual state. Activate passes its float
 * arguments to ParseParameters, which stores them in the per-effect fields and chooses normal,
 * forced or cancelled activation; after a successful activation, events are raised on the parent
 * Troop. CheckedInFixedUpdate caches the frame number that GetReceiveDamageMod later uses, queries
 * timed effects with updating allowed, and applies the periodic fire, poison and regeneration
 * ticks. The Get*Mod methods multiply together the parameters of whatever effects are active,
 * while the recolor, life bar and marker methods each pick a single visual through a fixed
 * priority chain.
 */
using System;
using UnityEngine;

namespace SOLNOZO.Model
{
    public class TroopEffectManager
    {
        /// <summary>
        /// Activation kinds returned by ParseParameters: forced is passed as true to
        /// TroopEffect.Activate, and cancelled skips activation and its follow-up events
        /// altogether.
        /// </summary>
        private const Int32 ACTIVATION_NORMAL = 0;
        private const Int32 ACTIVATION_FORCED = 1;
        private const Int32 ACTIVATION_CANCELLED = 2;

        /// <summary>
        /// Border thickness passed to HealthBar.SetBorder: every effect border uses 4, and the
        /// neutral black border falls back to 2.
        /// </summary>
        private const Single neutralLifeBarBorder = 2.0f;
        private const Single enforcedLifeBarBorder = 4.0f;
        private const Single dvergarBuffLifeBarBorder = 4.0f;
        private const Single radiationProtectionLifeBarBorder = 4.0f;
        private const Single poisonCloudLifeBarBorder = 4.0f;
        private const Single reflectionLifeBarBorder = 4.0f;
        private const Int32 EFFECT_MARKER_ENCOURAGE = 0;
        private const Int32 EFFECT_MARKER_BLOODRAGE = 2;
        private const Single invisibleAlpha = 0.6f;
        /// <summary>
        /// DvergarBuff interpolates between these two values by its modifier argument, so a
        /// modifier of 0 gives 0.9, 1 gives 0.7, and 0.5 gives 0.9 - 0.5 * 0.2 = 0.8.
        /// </summary>
        private const Single dvergarBuffShootingSpeedMin = 0.9f;
        private const Single dvergarBuffShootingSpeedMax = 0.7f;
        private const Single chronoTriggeredAlpha = 0.6f;

        /// <summary>
        /// Owning troop; it is the source of roar settings, max HP and troop type, and the target
        /// of damage, healing and ability events.
        /// </summary>
        private Troop parent;
        /// <summary>
        /// Indexed by the integer value of TroopEffectType, so the enum's values must run
        /// contiguously from 0 for the constructor and every lookup to line up.
        /// </summary>
        private TroopEffect[] troopEffects;
        /// <summary>
        /// Frame number from the last CheckedInFixedUpdate call, used by GetReceiveDamageMod, which
        /// has no frame parameter of its own, when it triggers AncientMistBlink.
        /// </summary>
        private Int64 cachedCurrentFrame;
        /// <summary>
        /// When set, RecolorSprite leaves the tint alone; the alpha lock is separate, so either
        /// channel group can be frozen independently.
        /// </summary>
        private Boolean spriteColorLocked;
        private Boolean spriteAlphaLocked;

        private Single minersTunnelAlpha;
        /// <summary>
        /// Flat damage per poison tick, truncated from the float argument at activation; negative
        /// values are clamped to 0 when the tick is applied.
        /// </summary>
        private Int32 poisonCloudDamage;

        //******************EFFECT RELATED VARIABLES

        // These values are default values of the parameters used when activating effects which have no parameters
        // They are the subject to change during application of TroopEffect
        private DalviVan.SecureTypes.SecureFloat freezeShootingSpeed = 5.0f;
        private DalviVan.SecureTypes.SecureFloat freezeWalkingSpeed = 0.5f;
        private DalviVan.SecureTypes.SecureFloat slowWalkingSpeed = 0.5f;
        private Int32 onFireDamageIntervalInFrames = WorldStats.FRAME_NUMBER_FOR_1000MS;
        private DalviVan.SecureTypes.SecureFloat courageShootingSpeed = 1.0f;
        private DalviVan.SecureTypes.SecureFloat panicWalkingSpeed = 3.0f;
        private DalviVan.SecureTypes.SecureFloat roarWalkingSpeed = 1.0f;
        private DalviVan.SecureTypes.SecureFloat enforceReceiveDamage = 1.0f;
        private DalviVan.SecureTypes.SecureFloat berserkShootingSpeed = 1.0f;
        private DalviVan.SecureTypes.SecureFloat berserkShootingDamage = 1.0f;
        private DalviVan.SecureTypes.SecureFloat bloodRageShootingSpeed = 1.0f;
        private DalviVan.SecureTypes.SecureFloat bloodRageShootingDamage = 1.0f;
        private Int32 healthRegenIntervalInFrames = WorldStats.FRAME_NUMBER_FOR_1000MS;
        private DalviVan.SecureTypes.SecureFloat ancientMistReceiveDamage = 1.0f;
        private DalviVan.SecureTypes.SecureFloat ancientMistShootingDamage = 1.0f;
        private Single ancientMistAlpha = 0.8f;
        private Single ancientMistBlinkAlpha = 1.0f;
        private DalviVan.SecureTypes.SecureFloat dvergarBuffShootingSpeed = 0.9f;
        private DalviVan.SecureTypes.SecureFloat minersTunnelWalkingSpeed = 0.0f;
        private DalviVan.SecureTypes.SecureFloat artifactReceiveDamage = 1.0f;
        private DalviVan.SecureTypes.SecureFloat artifactAttackSpeed = 1.0f;
        private DalviVan.SecureTypes.SecureFloat artifactShootingDamage = 1.0f;
        private DalviVan.SecureTypes.SecureFloat artifactWalkingSpeed = 1.0f;
        private DalviVan.SecureTypes.SecureFloat poisonCloudShootingSpeed = 0.0f;
        private Int32 poisonCloudDamageIntervalInFrames = WorldStats.FRAME_NUMBER_FOR_1000MS;
        private DalviVan.SecureTypes.SecureFloat guildFightHardShootingDamage = 0.9f;
        private DalviVan.SecureTypes.SecureFloat guildFightMasterShootingDamage = 0.8f;
        private DalviVan.SecureTypes.SecureFloat chronoTriggeredWalkingSpeed = 0.0f;
        private DalviVan.SecureTypes.SecureFloat guildQuestShootingDamage = 1.0f;
        private DalviVan.SecureTypes.SecureFloat reflectionReflectedDamage = 1.0f;

        // These colors are intended to be the result colors when using proper blending options
        private static Color neutralColorMask = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        private static Color freezeColorMask = new Color(0.0f, 0.5f, 1.0f);
        private static Color onFireColorMask = new Color(1.0f, 0.5f, 0.0f);
        private static Color radiationColorMask = new Color(1.0f, 0.0f, 1.0f);
        private static Color ancientMistColorMask = new Color(0.6f, 1.0f, 0.9f);
        private static Color ancientMistBlinkColorMask = new Color(0.0f, 1.0f, 0.8f);
        private static Color poisonCloudColorMask = new Color(1.0f, 0.75f, 1.0f);
        private static Color chronoTriggeredColorMask = new Color(0.0f, 1.0f, 1.0f);
        private static Color reflectionColorMask = new Color(1.0f, 0.8f, 0.2f);

        private static Color neutralLifeBarColor = new Color(0.0f, 0.0f, 0.0f);
        private static Color enforceLifeBarColor = new Color(0.3f, 1.0f, 1.0f);
        private static Color dvergarBuffLifeBarColor = new Color(0.9f, 0.7f, 0.4f);
        private static Color radiationProtectionLifeBarColor = new Color(0.9f, 0.8f, 1.0f);
        private static Color poisonCloudLifeBarColor = new Color(1.0f, 0.3f, 1.0f);
        private static Color reflectionLifeBarColor = new Color(1.0f, 0.8f, 0.2f);

        /// <summary>
        /// Write-only hooks that let callers replace the default multipliers; the new value only
        /// takes effect through the matching Get*Mod call while that effect is active.
        /// </summary>
        public Single CourageShootingSpeed
        {
            set { this.courageShootingSpeed = value; }
        }

        public Single EnforceReceiveDamage
        {
            set { this.enforceReceiveDamage = value; }
        }

        public Single GuildFightHardShootingDamage
        {
            set { this.guildFightHardShootingDamage = value; }
        }

        public Single GuildFightMasterShootingDamage
        {
            set { this.guildFightMasterShootingDamage = value; }
        }

        public Single GuildQuestShootingDamage
        {
            set { this.guildQuestShootingDamage = value; }
        }

        /// <summary>
        /// Exposes the value stored from Reflection's second argument, or 1 if Reflection has never
        /// been activated with arguments.
        /// </summary>
        public Single ReflectedDamageMultiplier
        {
            get { return (Single)reflectionReflectedDamage; }
        }

        /// <summary>
        /// Builds one inactive TroopEffect for every enum name, e.g. an enum with 25 names yields
        /// slots 0 to 24.
        /// </summary>
        public TroopEffectManager(Troop parent)
        {
            this.parent = parent;

            Int32 numberOfEffectTypes = Enum.GetNames(typeof(TroopEffectType)).Length;
            this.troopEffects = new TroopEffect[numberOfEffectTypes];

            for (Int32 i = 0; i < numberOfEffectTypes; ++i)
            {
                this.troopEffects[i] = new TroopEffect((TroopEffectType)i);
            }
        }

        /// <summary>
        /// Deactivates every slot directly, so unlike Deactivate it raises no immobilize or
        /// ability-cancel events on the parent.
        /// </summary>
        public void Reset()
        {
            for (Int32 i = 0; i < this.troopEffects.Length; ++i)
            {
                this.troopEffects[i].Deactivate();
            }
        }

        /// <summary>
        /// Parameters are parsed and stored before the slot is activated, so they are overwritten
        /// even when TroopEffect.Activate then returns false. Callers must supply as many arguments
        /// as ParseParameters reads for that type, or indexing args throws.
        /// </summary>
        public void Activate(TroopEffectType type, Int64 currentFrameNumber, params Single[] args)
        {
            Int32 activationType = ParseParameters(type, args);
            if (activationType != ACTIVATION_CANCELLED)
            {
                if (this.troopEffects[(Int32)type].Activate(currentFrameNumber, activationType == ACTIVATION_FORCED))
                {
                    // Only reached when the slot reports a successful activation, so events such
                    // as RaiseImmobilizeEvent(true) are not raised for a rejected activation.
                    ActionsAfterSuccessfulActivation(type, args);
                }
            }
        }

        /// <summary>
        /// Always raises the type's deactivation event (immobilize release or Berserk cancel), even
        /// if the effect was already inactive.
        /// </summary>
        public void Deactivate(TroopEffectType type)
        {
            this.troopEffects[(Int32)type].Deactivate();
            ActionsAfterDeactivation(type);
        }

        /// <summary>
        /// Passes updateIfNeeded through to the slot, and with performActionsAfter runs the
        /// per-frame tick for an active effect or the cancel event for an inactive one. Those
        /// actions run on every such call, not only on a state change.
        /// </summary>
        public Boolean IsActive(TroopEffectType type, Int64 currentFrameNumber, 
            Boolean updateIfNeeded = false, Boolean performActionsAfter = false)
        {
            Boolean active = this.troopEffects[(Int32)type].IsActive(currentFrameNumber, updateIfNeeded);
            if (performActionsAfter)
            {
                if (active)
                {
                    ActionsIfActive(type, currentFrameNumber);
                }
                else
                {
                    ActionsIfNotActive(type, currentFrameNumber);
                }
            }
            return active;
        }

        /// <summary>
        /// Reads the slot with the parameterless TroopEffect.IsActive overload, which takes no
        /// frame number.
        /// </summary>
        public Boolean IsActive(TroopEffectType type)
        {
            return this.troopEffects[(Int32)type].IsActive();
        }

        private void SetDuration(TroopEffectType type, Int64 durationInFrames)
        {
            this.troopEffects[(Int32)type].SetDuration(durationInFrames);
        }

        /// <summary>
        /// Effects with no case here, such as Enforce or Invisible, activate normally with their
        /// current field values. Durations arrive as floats and are truncated to Int64 frames, e.g.
        /// 90.7 becomes 90.
        /// </summary>
        private Int32 ParseParameters(TroopEffectType type, params Single[] args)
        {
            Int32 activationType = ACTIVATION_NORMAL;

            switch (type)
            {
                case TroopEffectType.Freeze:
                    activationType = ACTIVATION_FORCED;
                    break;
                case TroopEffectType.Slow:
                    SetDuration(type, (Int64)args[0]);
                    this.slowWalkingSpeed = args[1];
                    activationType = ACTIVATION_FORCED;
                    break;
                case TroopEffectType.Immobilize:
                    activationType = ACTIVATION_FORCED;
                    break;
                case TroopEffectType.Roar:
                    // Roar takes its duration and speed coefficient from the parent, not from
                    // args; a roar time of 0 cancels activation, but the duration and coefficient
                    // are still written.
                    if (this.parent.GetRoarTime() == 0) activationType = ACTIVATION_CANCELLED;
                    SetDuration(type, this.parent.GetRoarTime());
                    this.roarWalkingSpeed = this.parent.GetRoarCoef();
                    break;
                // Berserk sets no duration here, so its slot keeps whatever duration it already
                // had.
                case TroopEffectType.Berserk:
                    this.berserkShootingSpeed = args[0];
                    this.berserkShootingDamage = args[1];
                    break;
                case TroopEffectType.BloodRage:
                    this.bloodRageShootingSpeed = args[0];
                    this.bloodRageShootingDamage = args[1];
                    SetDuration(type, (Int64)args[2]);
                    activationType = ACTIVATION_FORCED;
                    break;
                case TroopEffectType.AncientMist:
                    SetDuration(type, (Int64)args[0]);
                    this.ancientMistReceiveDamage = args[1];
                    this.ancientMistShootingDamage = args[2];
                    activationType = ACTIVATION_FORCED;
                    break;
                case TroopEffectType.AncientMistBlink:
                    activationType = ACTIVATION_FORCED;
                    break;
                case TroopEffectType.DvergarBuff:
                    activationType = ACTIVATION_FORCED;
                    Single modifier = args[0];
                    // Worked case: a modifier of 0.25 gives 0.9 - 0.25 * (0.9 - 0.7) = 0.85, which
                    // GetShootingSpeedMod then multiplies in.
                    this.dvergarBuffShootingSpeed = dvergarBuffShootingSpeedMin - (modifier * (dvergarBuffShootingSpeedMin - dvergarBuffShootingSpeedMax));
                    break;
                case TroopEffectType.ArtifactReduction:
                    this.artifactReceiveDamage = args[0];
                    break;
                case TroopEffectType.ArtifactAttackSpeed:
                    this.artifactAttackSpeed = args[0];
                    break;
                case TroopEffectType.ArtifactDamage:
                    this.artifactShootingDamage = args[0];
                    break;
                case TroopEffectType.ArtifactWalkSpeed:
                    this.artifactWalkingSpeed = args[0];
                    break;
                case TroopEffectType.RadiationProtection:
                    SetDuration(type, (Int64)args[0]);
                    activationType = ACTIVATION_FORCED;
                    break;
                case TroopEffectType.PoisonCloud:
                    SetDuration(type, (Int64)args[0]);
                    // args are [duration, damage per tick, shooting speed factor]; the damage is
                    // truncated to a whole number.
                    this.poisonCloudDamage = (Int32)args[1];
                    this.poisonCloudShootingSpeed = args[2];
                    activationType = ACTIVATION_FORCED;
                    break;
                case TroopEffectType.ChronoTriggered:
                    SetDuration(type, (Int64)args[0]);
                    activationType = ACTIVATION_FORCED;
                    break;
                case TroopEffectType.Reflection:
                    SetDuration(type, (Int64)args[0]);
                    this.reflectionReflectedDamage = args[1];
                    activationType = ACTIVATION_FORCED;
                    break;
            }

            return activationType;
        }

        /// <summary>
        /// Enforce raises the damage-received event on activation; Immobilize, Roar, Berserk and
        /// BloodRage raise their own start events, and every other type raises nothing.
        /// </summary>
        private void ActionsAfterSuccessfulActivation(TroopEffectType type, params Single[] args)
        {
            switch (type)
            {
                case TroopEffectType.Enforce:
                    parent.RaiseDamageReceivedEvent();
                    break;
                case TroopEffectType.Immobilize:
                    parent.RaiseImmobilizeEvent(true);
                    break;
                case TroopEffectType.Roar:
                    parent.RaiseAbilityActivatedEvent(Troop.RandomAbility.Roar);
                    break;
                case TroopEffectType.Berserk:
                    parent.RaiseAbilityActivatedEvent(Troop.RandomAbility.Berserk);
                    break;
                case TroopEffectType.BloodRage:
                    parent.RaiseAbilityActivatedEvent(Troop.RandomAbility.BloodRage);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only Immobilize and Berserk react to an explicit Deactivate. Roar and BloodRage
        /// cancellations are raised instead from ActionsIfNotActive when a query finds them
        /// inactive.
        /// </summary>
        private void ActionsAfterDeactivation(TroopEffectType type)
        {
            switch (type)
            {
                case TroopEffectType.Immobilize:
                    parent.RaiseImmobilizeEvent(false);
                    break;
                case TroopEffectType.Berserk:
                    parent.RaiseAbilityCanceledEvent(Troop.RandomAbility.Berserk);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Ticks fire when the number of frames since the effect's timestamp is a multiple of the
        /// interval, so they fire on the timestamp frame itself and then every interval after it.
        /// </summary>
        private void ActionsIfActive(TroopEffectType type, Int64 currentFrameNumber)
        {
            switch (type)
            {
                case TroopEffectType.OnFire:
                    if ((currentFrameNumber - this.troopEffects[(Int32)type].TimestampInFrames) % this.onFireDamageIntervalInFrames == 0)
                    {
                        // Burns 1% of max HP per tick, or 1.5% for the pig tank type, never less
                        // than 1; e.g. max HP 500 gives 5, or 7 for a pig tank (7.5 truncated),
                        // and max HP 50 gives 0 after truncation, raised to 1.
                        this.parent.ReceiveDamages(Mathf.Max(1, (Int32)(this.parent.GetMaxHP() * 0.1f * (this.parent.GetType() != TroopStats.TROOP_TYPE_PIG_TANK ? 0.1f : 0.15f))), true);
                    }
                    break;
                case TroopEffectType.PoisonCloud:
                    if ((currentFrameNumber - this.troopEffects[(Int32)type].TimestampInFrames) % this.poisonCloudDamageIntervalInFrames == 0)
                    {
                        this.parent.ReceiveDamages(Mathf.Max(0, this.poisonCloudDamage), true);
                    }
                    break;
                case TroopEffectType.HealthRegen:
                    // When Heal returns false, shifting the timestamp by one frame makes the
                    // modulo test match again on the next frame. Healing is therefore retried
                    // every frame until it succeeds, and later ticks are counted from the shifted
                    // timestamp.
                    if ((currentFrameNumber - this.troopEffects[(Int32)type].TimestampInFrames) % this.healthRegenIntervalInFrames == 0 && this.parent.Heal(0.16f, true) == false)
                    {
                        this.troopEffects[(Int32)type].TimestampInFrames += 1;
                    }
                    break;
            }
        }

        /// <summary>
        /// Raises the cancel event on every query that finds Roar or BloodRage inactive with
        /// performActionsAfter set, not just once per expiry.
        /// </summary>
        private void ActionsIfNotActive(TroopEffectType type, Int64 currentFrameNumber)
        {
            switch (type)
            {
                case TroopEffectType.Roar:
                    parent.RaiseAbilityCanceledEvent(Troop.RandomAbility.Roar);
                    break;
                case TroopEffectType.BloodRage:
                    parent.RaiseAbilityCanceledEvent(Troop.RandomAbility.BloodRage);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only OnFire, PoisonCloud and HealthRegen run per-frame actions here; the other effects
        /// are queried with updating allowed but perform no actions, so BloodRage's cancel event is
        /// not raised from this method.
        /// </summary>
        public void CheckedInFixedUpdate(Int64 currentFrame, Boolean isFalling)
        {
            this.cachedCurrentFrame = currentFrame;

            this.IsActive(TroopEffectType.OnFire, currentFrame, true, true);
            this.IsActive(TroopEffectType.BloodRage, currentFrame, true, false);
            this.IsActive(TroopEffectType.Enforce, currentFrame, true, false);
            this.IsActive(TroopEffectType.AncientMist, currentFrame, true, false);
            this.IsActive(TroopEffectType.AncientMistBlink, currentFrame, true, false);
            this.IsActive(TroopEffectType.DvergarBuff, currentFrame, true, false);
            this.IsActive(TroopEffectType.RadiationProtection, currentFrame, true, false);
            this.IsActive(TroopEffectType.PoisonCloud, currentFrame, true, true);
            this.IsActive(TroopEffectType.ChronoTriggered, currentFrame, true, false);
            this.IsActive(TroopEffectType.Reflection, currentFrame, true, false);
            // Regeneration is neither ticked nor updated while the troop is falling, so its tick
            // schedule pauses for that time.
            if (!isFalling)
            {
                this.IsActive(TroopEffectType.HealthRegen, currentFrame, true, true);
            }
        }

        public void SetSpriteColorLock(Boolean locked)
        {
            this.spriteColorLocked = locked;
        }

        public void SetSpriteAlphaLock(Boolean locked)
        {
            this.spriteAlphaLocked = locked;
        }

        /// <summary>
        /// The tint and the alpha are chosen independently; each chain applies only its first
        /// active effect, so lower-priority effects stay hidden until the higher ones end.
        /// </summary>
        public void RecolorSprite(PackedSprite troopSprite, Int64 currentFrame)
        {
            if (troopSprite == null) return;

            Boolean colorChanged = false;
            Color color = troopSprite.Color;
            Single alpha = color.a;

            if (!this.spriteColorLocked)
            {
                // Alpha is forced to 1 so the whole-color comparison against masks built with
                // alpha 1 can succeed; the sprite's own alpha is restored after the tint is
                // chosen.
                color.a = 1;
                // Tint priority: Freeze, OnFire, Radiation, AncientMistBlink, AncientMist,
                // PoisonCloud, ChronoTriggered, Reflection, then the neutral white.
                if (IsActive(TroopEffectType.Freeze, currentFrame))
                {
                    if (!color.Equals(freezeColorMask))
                    {
                        color.r = freezeColorMask.r;
                        color.g = freezeColorMask.g;
                        color.b = freezeColorMask.b;
                        colorChanged = true;
                    }
                }
                else if (IsActive(TroopEffectType.OnFire, currentFrame))
                {
                    if (!color.Equals(onFireColorMask))
                    {
                        color.r = onFireColorMask.r;
                        color.g = onFireColorMask.g;
                        color.b = onFireColorMask.b;
                        colorChanged = true;
                    }
                }
                else if (IsActive(TroopEffectType.Radiation, currentFrame))
                {
                    if (!color.Equals(radiationColorMask))
                    {
                        color.r = radiationColorMask.r;
                        color.g = radiationColorMask.g;
                        color.b = radiationColorMask.b;
                        colorChanged = true;
                    }
                }
                else if (IsActive(TroopEffectType.AncientMistBlink, currentFrame))
                {
                    if (!color.Equals(ancientMistBlinkColorMask))
                    {
                        color.r = ancientMistBlinkColorMask.r;
                        color.g = ancientMistBlinkColorMask.g;
                        color.b = ancientMistBlinkColorMask.b;
                        colorChanged = true;
                    }
                }
                else if (IsActive(TroopEffectType.AncientMist, currentFrame))
                {
                    if (!color.Equals(ancientMistColorMask))
                    {
                        color.r = ancientMistColorMask.r;
                        color.g = ancientMistColorMask.g;
                        color.b = ancientMistColorMask.b;
                        colorChanged = true;
                    }
                }
                else if (IsActive(TroopEffectType.PoisonCloud, currentFrame))
                {
                    if (!color.Equals(poisonCloudColorMask))
                    {
                        color.r = poisonCloudColorMask.r;
                        color.g = poisonCloudColorMask.g;
                        color.b = poisonCloudColorMask.b;
                        colorChanged = true;
                    }
                }
                else if (IsActive(TroopEffectType.ChronoTriggered, currentFrame))
                {
                    if (!color.Equals(chronoTriggeredColorMask))
                    {
                        color.r = chronoTriggeredColorMask.r;
                        color.g = chronoTriggeredColorMask.g;
                        color.b = chronoTriggeredColorMask.b;
                        colorChanged = true;
                    }
                }
                else if (IsActive(TroopEffectType.Reflection, currentFrame))
                {
                    if (!color.Equals(reflectionColorMask))
                    {
                        color.r = reflectionColorMask.r;
                        color.g = reflectionColorMask.g;
                        color.b = reflectionColorMask.b;
                        colorChanged = true;
                    }
                }
                else
                {
                    if (!color.Equals(neutralColorMask))
                    {
                        color.r = neutralColorMask.r;
                        color.g = neutralColorMask.g;
                        color.b = neutralColorMask.b;
                        colorChanged = true;
                    }
                }

                color.a = alpha;
            }

            // The alpha chain uses the frame-less IsActive overload. Priority is Invisible,
            // AncientMistBlink, AncientMist, MinersTunnel, ChronoTriggered, then fully opaque.
            if (!this.spriteAlphaLocked)
            {
                // Have to apply alpha. Invisibility has the highest priority
                if (IsActive(TroopEffectType.Invisible))
                {
                    if (alpha != invisibleAlpha)
                    {
                        color.a = invisibleAlpha;
                        colorChanged = true;
                    }
                }
                else if (IsActive(TroopEffectType.AncientMistBlink))
                {
                    if (alpha != this.ancientMistBlinkAlpha)
                    {
                        color.a = this.ancientMistBlinkAlpha;
                        colorChanged = true;
                    }
                }
                else if (IsActive(TroopEffectType.AncientMist))
                {
                    if (alpha != this.ancientMistAlpha)
                    {
                        color.a = this.ancientMistAlpha;
                        colorChanged = true;
                    }
                }
                else if (IsActive(TroopEffectType.MinersTunnel))
                {
                    if (alpha != this.minersTunnelAlpha)
                    {
                        color.a = this.minersTunnelAlpha;
                        colorChanged = true;
                    }
                }
                else if (IsActive(TroopEffectType.ChronoTriggered))
                {
                    if (alpha != chronoTriggeredAlpha)
                    {
                        color.a = chronoTriggeredAlpha;
                        colorChanged = true;
                    }
                }
                else
                {
                    if (alpha != 1f)
                    {
                        color.a = 1f;
                        colorChanged = true;
                    }
                }
            }

            // Only call setter if there has been a change. Calling setter also makes SpriteManager to update sprite.
            if (colorChanged)
            {
                troopSprite.Color = color;
            }
        }

        /// <summary>
        /// Shows only one border, chosen in the order Enforce, DvergarBuff, RadiationProtection,
        /// PoisonCloud, Reflection, then neutral black. Only the color is compared, so SetBorder is
        /// called only when the wanted color differs from the current one.
        /// </summary>
        public void UpdateLifeBarBorder(HealthBar lifeBar, Int64 currentFrame)
        {
            if (lifeBar == null) return;

            if (IsActive(TroopEffectType.Enforce, currentFrame))
            {
                Color borderColor = lifeBar.BorderColor;
                if (!borderColor.Equals(enforceLifeBarColor))
                {
                    lifeBar.SetBorder(enforcedLifeBarBorder, enforceLifeBarColor);
                }
            }
            else if (IsActive(TroopEffectType.DvergarBuff, currentFrame))
            {
                Color borderColor = lifeBar.BorderColor;
                if (!borderColor.Equals(dvergarBuffLifeBarColor))
                {
                    lifeBar.SetBorder(dvergarBuffLifeBarBorder, dvergarBuffLifeBarColor);
                }
            }
            else if (IsActive(TroopEffectType.RadiationProtection, currentFrame))
            {
                Color borderColor = lifeBar.BorderColor;
                if (!borderColor.Equals(radiationProtectionLifeBarColor))
                {
                    lifeBar.SetBorder(radiationProtectionLifeBarBorder, radiationProtectionLifeBarColor);
                }
            }
            else if (IsActive(TroopEffectType.PoisonCloud, currentFrame))
            {
                Color borderColor = lifeBar.BorderColor;
                if (!borderColor.Equals(poisonCloudLifeBarColor))
                {
                    lifeBar.SetBorder(poisonCloudLifeBarBorder, poisonCloudLifeBarColor);
                }
            }
            else if (IsActive(TroopEffectType.Reflection, currentFrame))
            {
                Color borderColor = lifeBar.BorderColor;
                if (!borderColor.Equals(reflectionLifeBarColor))
                {
                    lifeBar.SetBorder(reflectionLifeBarBorder, reflectionLifeBarColor);
                }
            }
            else
            {
                if (!lifeBar.BorderColor.Equals(neutralLifeBarColor))
                {
                    lifeBar.SetBorder(neutralLifeBarBorder, neutralLifeBarColor);
                }
            }
        }

        /// <summary>
        /// BloodRage takes precedence over Encourage; when neither is active the sprite is not
        /// touched, so it keeps its last frame.
        /// </summary>
        public void UpdateEffectMarker(PackedSprite effectSprite, Int64 currentFrame)
        {
            if (effectSprite != null)
            {
                if (IsActive(TroopEffectType.BloodRage, currentFrame))
                {
                    effectSprite.SetFrame(0, EFFECT_MARKER_BLOODRAGE);
                }
                else if (IsActive(TroopEffectType.Encourage, currentFrame))
                {
                    effectSprite.SetFrame(0, EFFECT_MARKER_ENCOURAGE);
                }
            }
        }

        /// <summary>
        /// Multipliers combine by product, while Berserk and BloodRage divide by their factor; e.g.
        /// Freeze (5) with Berserk factor 2 gives 1 * 5 / 2 = 2.5. Each query passes updateIfNeeded
        /// as true, so expired effects can change state here.
        /// </summary>
        public Single GetShootingSpeedMod(Int64 currentFrame)
        {
            Single mod = 1;

            if (IsActive(TroopEffectType.Freeze, currentFrame, true))
            {
                mod *= freezeShootingSpeed;
            }
            if (IsActive(TroopEffectType.Encourage, currentFrame, true))
            {
                mod *= courageShootingSpeed;
            }
            if (IsActive(TroopEffectType.DvergarBuff, currentFrame, true))
            {
                mod *= this.dvergarBuffShootingSpeed;
            }
            if (IsActive(TroopEffectType.Berserk, currentFrame, true))
            {
                mod /= berserkShootingSpeed;
            }
            if (IsActive(TroopEffectType.BloodRage, currentFrame, true))
            {
                mod /= bloodRageShootingSpeed;
            }
            if (IsActive(TroopEffectType.ArtifactAttackSpeed, currentFrame, true))
            {
                mod *= artifactAttackSpeed;
            }
            if (IsActive(TroopEffectType.PoisonCloud, currentFrame, true))
            {
                mod *= poisonCloudShootingSpeed;
            }
            if (IsActive(TroopEffectType.ChronoTriggered, currentFrame, true))
            {
                mod = currentFrame + 1;
            }
            return mod;
        }


        /// <summary>
        /// Factors multiply together, e.g. Freeze 0.5 with Slow 0.5 gives 0.25, and an active
        /// ChronoTriggered multiplies by its default of 0, which zeroes the result.
        /// </summary>
        public Single GetWalkingSpeedMod(Int64 currentFrame)
        {
            Single mod = 1;
            if (IsActive(TroopEffectType.Freeze, currentFrame, true))
            {
                mod *= freezeWalkingSpeed;
            }
            if (IsActive(TroopEffectType.Slow, currentFrame, true))
            {
                mod *= slowWalkingSpeed;
            }
            if (IsActive(TroopEffectType.Panic, currentFrame))
            {
                mod *= this.panicWalkingSpeed;
            }
            // performActionsAfter is set for Roar, so each call made while Roar is inactive raises
            // the Roar cancel event on the parent.
            if (IsActive(TroopEffectType.Roar, currentFrame, true, true))
            {
                mod *= roarWalkingSpeed;
            }
            if (IsActive(TroopEffectType.MinersTunnel, currentFrame, true, true))
            {
                mod *= this.minersTunnelWalkingSpeed;
            }
            if (IsActive(TroopEffectType.ArtifactWalkSpeed))
            {
                mod *= this.artifactWalkingSpeed;
            }
            if (IsActive(TroopEffectType.ChronoTriggered, currentFrame, true))
            {
                mod *= this.chronoTriggeredWalkingSpeed;
            }
            return mod;
        }

        /// <summary>
        /// Reads the slots' stored state without passing a frame. An active Invincible multiplies
        /// by 0, so the result is 0 regardless of the other factors.
        /// </summary>
        public Single GetReceiveDamageMod()
        {
            Single mod = 1;

            if (this.troopEffects[(Int32)TroopEffectType.Enforce].IsActive())
            {
                mod *= this.enforceReceiveDamage;
            }
            if (this.troopEffects[(Int32)TroopEffectType.AncientMist].IsActive())
            {
                mod *= this.ancientMistReceiveDamage;

                /* Trigger AncientMistBlink effect */
                this.troopEffects[(Int32)TroopEffectType.AncientMistBlink].Activate(cachedCurrentFrame, false);
            }
            if (IsActive(TroopEffectType.ArtifactReduction))
            {
                mod *= this.artifactReceiveDamage;
            }
            if (this.troopEffects[(Int32)TroopEffectType.Invincible].IsActive())
            {
                mod *= 0;
            }

            return mod;
        }

        /// <summary>
        /// All active damage factors multiply together; e.g. GuildFightHard and GuildFightMaster at
        /// their defaults of 0.9 and 0.8 give 0.72.
        /// </summary>
        public Single GetShootingDamageMod()
        {
            Single mod = 1;

            if (this.troopEffects[(Int32)TroopEffectType.Berserk].IsActive())
            {
                mod *= this.berserkShootingDamage;
            }
            if (this.troopEffects[(Int32)TroopEffectType.BloodRage].IsActive())
            {
                mod *= this.bloodRageShootingDamage;
            }
            if (this.troopEffects[(Int32)TroopEffectType.AncientMist].IsActive())
            {
                mod *= this.ancientMistShootingDamage;
            }
            if (IsActive(TroopEffectType.ArtifactDamage))
            {
                mod *= this.artifactShootingDamage;
            }
            if (IsActive(TroopEffectType.GuildFightHard))
            {
                mod *= this.guildFightHardShootingDamage;
            }
            if (IsActive(TroopEffectType.GuildFightMaster))
            {
                mod *= this.guildFightMasterShootingDamage;
            }
            if (IsActive(TroopEffectType.GuildQuestDamage))
            {
                mod *= this.guildQuestShootingDamage;
            }

            return mod;
        }
    }
}
