/*
 * Keeps one BuildingEffect per BuildingEffectType for a parent Building and ties the effects to
 * damage and visuals. Activate first reads type-specific arguments into duration, damage and speed
 * fields, then starts the effect; PoisonCloud, ReflectionBlink and HighFlameBurn always restart.
 * CheckedInFixedUpdate has to run every frame: it expires those three effects and deals poison and
 * burn damage on exact interval frames. RecolorSprite and UpdateLifeBarBorder show one effect at a
 * time in the order PoisonCloud, ReflectionBlink, HighFlameBurn, then neutral. GetShootingSpeedMod
 * reads the frame cached by the last update.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using DalviVan.SecureTypes;

namespace SOLNOZO.Model
{
    public class BuildingEffectManager
    {
        /// <summary>
        /// These are the statuses from ParseParameters: FORCED restarts an effect even while it
        /// runs, while NORMAL starts it only when it is inactive.
        /// </summary>
        private const int ACTIVATION_NORMAL      = 0;
        private const int ACTIVATION_FORCED      = 1;
        private const int ACTIVATION_CANCELLED   = 2;

        // Цвет не-активного состояния. 
        private static Color neutralColorMask = new Color( 1.0f,  1.0f,  1.0f);

        // Цвета эффектов в активном состоянии. 
        private static Color poisonCloudColorMask  = new Color( 1.0f,  0.75f, 1.0f);
        private static Color reflectionBlinkColorMask = new Color( 1.0f,  0.8f,  0.2f);
        private static Color highFlameBurnColorMask = new Color( 1.0f,  0.7f,  0.4f);

        // The border size for lifebar.
        private const float neutralLifeBarBorder     = 2f;
        private const float poisonCloudLifeBarBorder = 2f;
        private const float reflectionBlinkLifeBarBorder = 4f;
        private const float highFlameBurnLifeBarBorder = 2f;

        // Цвета рамок полосок жизни для эффектов. 
        private static Color neutralLifeBarColor     = new Color( 0f,  0f,  0f);
        private static Color poisonCloudLifeBarColor = new Color( 1.0f, 0.3f, 1.0f);
        private static Color reflectionBlinkLifeBarColor = new Color( 1.0f, 0.8f, 0.2f);
        private static Color highFlameBurnLifeBarColor = new Color( 1.0f, 0.35f, 0.0f);

        /// <summary>
        /// The building that takes the periodic poison and burn damage.
        /// </summary>
        Building parent;

        private Dictionary<BuildingEffectType, BuildingEffect> BuildingEffects;

        /// <summary>
        /// Holds the frame passed to the last CheckedInFixedUpdate; GetShootingSpeedMod has no
        /// frame argument and uses this.
        /// </summary>
        private long cachedCurrentFrame;

        // This is for painter building not to allow change parts colors. 
        private bool spriteColorLocked = false;
        
        // All the parameters needed for building effects.
        private SecureFloat poisonCloudShootingSpeed        = 1.0f;
        /// <summary>
        /// Overwritten from args[1] on each PoisonCloud activation and truncated to int; a negative
        /// value deals 0.
        /// </summary>
        private SecureInt   poisonCloudDamage                = 0;
        /// <summary>
        /// Damage falls on frames whose offset from the activation frame is a multiple of this
        /// interval.
        /// </summary>
        private SecureInt   poisonCloudDamageIntervalInFrames = WorldStats.FRAME_NUMBER_FOR_1000MS;

        /// <summary>
        /// Set from args[1] on each HighFlameBurn activation and truncated to int.
        /// </summary>
        private SecureInt   highFlameBurnDamage                = 0;
        private SecureInt   highFlameBurnDamageIntervalInFrames = WorldStats.FRAME_NUMBER_FOR_1000MS;


        /// <summary>
        /// Keys are made by casting 0 to count - 1 to the enum, so the enum's values must run
        /// contiguously from 0. A gap leaves a value without an entry, and lookups for it throw
        /// KeyNotFoundException.
        /// </summary>
        public BuildingEffectManager(Building parent)
        {
            this.parent = parent;

            BuildingEffects = new Dictionary<BuildingEffectType, BuildingEffect>();

            int effectCount = Enum.GetNames(typeof(BuildingEffectType)).Length;

            for (int i = 0; i < effectCount; ++i) {
                BuildingEffectType effect = (BuildingEffectType) i;
                
                BuildingEffects.Add(effect, new BuildingEffect(effect));    
            }
        }

        /// <summary>
        /// Clears every effect's flag directly, without running ActionsAfterDeactivation.
        /// </summary>
        public void Reset()
        {
            foreach (KeyValuePair<BuildingEffectType, BuildingEffect> pair in BuildingEffects) {
                pair.Value.Deactivate();
            }
        }


        /// <summary>
        /// Parameters are parsed before activation, so a forced restart already uses the new
        /// duration and damage.
        /// </summary>
        public void Activate(BuildingEffectType type, long currentFrameNumber, params float[] args)
        {
            int activationStatus = ParseParameters(type, args);

            if (activationStatus != ACTIVATION_CANCELLED && BuildingEffects[type].Activate(currentFrameNumber, activationStatus == ACTIVATION_FORCED)) {
                ActionsAfterSuccessfulActivation(type, args);    
            }
            
        }

        public void Deactivate(BuildingEffectType type)
        {
            BuildingEffects[type].Deactivate();

            ActionsAfterDeactivation(type);
        }


        /// <summary>
        /// With updateIfNeeded, an expired effect is switched off first, so on the frame it expires
        /// ActionsIfNotActive runs instead of a damage hit.
        /// </summary>
        public bool IsActive(BuildingEffectType type, long currentFrameNumber, bool updateIfNeeded = false, bool performActionsAfter = false)
        {
            bool isActive = BuildingEffects[type].IsActive(currentFrameNumber, updateIfNeeded);

            if (performActionsAfter) {
                if (isActive) {
                    ActionsIfActive(type, currentFrameNumber);
                }
                else {
                    ActionsIfNotActive(type, currentFrameNumber);
                }
            }

            return isActive;
        }

        /// <summary>
        /// Returns the stored flag without any expiry check.
        /// </summary>
        public bool IsActive(BuildingEffectType type)
        {
            return BuildingEffects[type].IsActive();
        }

        private void SetDuration(BuildingEffectType type, long durationInFrames)
        {
            BuildingEffects[type].SetDuration(durationInFrames);
        }

        /// <summary>
        /// PoisonCloud needs args for duration in frames, damage and a shooting-speed factor;
        /// HighFlameBurn needs duration and damage. Fewer args throw IndexOutOfRangeException, and
        /// the casts truncate, so 2.9 becomes 2.
        /// </summary>
        private int ParseParameters(BuildingEffectType type, params float[] args)
        {
            int status = ACTIVATION_NORMAL;

            switch (type) {
                case BuildingEffectType.PoisonCloud:
                    SetDuration(type, (long)args[0]);
                    poisonCloudDamage               = (int)args[1];
                    poisonCloudShootingSpeed        = args[2]; 
                    status                        = ACTIVATION_FORCED;
                    break;

                case BuildingEffectType.ReflectionBlink:
                    status = ACTIVATION_FORCED;
                    break;

                   case BuildingEffectType.HighFlameBurn:
                    SetDuration(type, (long)args[0]);
                    highFlameBurnDamage               = (int)args[1];
                    status                        = ACTIVATION_FORCED;
                    break;

                    
                default:
                    break;
            }

            return status;
        }


        private void ActionsAfterSuccessfulActivation(BuildingEffectType type, params float[] args)
        {
            switch (type) {
                default:
                    break;
            }
        }

        private void ActionsAfterDeactivation(BuildingEffectType type)
        {
            switch (type) {
                default:
                    break;
            }
        }

        private void ActionsIfActive(BuildingEffectType type, long currentFrameNumber)
        {
            switch (type) {

                case BuildingEffectType.PoisonCloud:
                    // Take a poison with duration 300 and interval 100, started at frame 100 and
                    // checked every frame from that frame on. It hits at 100, 200, 300 and 400,
                    // then expires at 401. A skipped frame misses its hit.
                    if ((currentFrameNumber - BuildingEffects[type].TimestampInFrames) % poisonCloudDamageIntervalInFrames == 0) {
                        parent.ReceiveDamages(Mathf.Max(0, (int) poisonCloudDamage), true);
                    }
                    break;

                    case BuildingEffectType.HighFlameBurn:
                    if ((currentFrameNumber - BuildingEffects[type].TimestampInFrames) % highFlameBurnDamageIntervalInFrames == 0) {
                        parent.ReceiveDamages(Mathf.Max(0, (int) highFlameBurnDamage), true);
                    }
                    break;

                default:
                    break;
            }

        }

        private void ActionsIfNotActive(BuildingEffectType type, long currentFrameNumber)
        {
            switch (type) {
                default:
                    break;
            }
        }


        public void CheckedInFixedUpdate(long currentFrame)
        {
            // The frame is cached before the checks because GetShootingSpeedMod relies on it
            // between updates.
            cachedCurrentFrame = currentFrame;

            IsActive(BuildingEffectType.PoisonCloud, currentFrame, true, true);
            IsActive(BuildingEffectType.ReflectionBlink, currentFrame, true, true);
            IsActive(BuildingEffectType.HighFlameBurn, currentFrame, true, true);
        }


        public void SetSpriteColorLock(bool locked)
        {
            spriteColorLocked = locked;
        }

        /// <summary>
        /// A null sprite or a locked color leaves the sprite untouched. Otherwise the RGB is set to
        /// the mask of the first active effect and written back only if it differs.
        /// </summary>
        public void RecolorSprite(PackedSprite BuildingSprite, long currentFrame)
        {
            if (BuildingSprite == null)  {
                return;
            }

            bool changed = false;
            Color color  = BuildingSprite.Color;
            float alpha  = color.a;

            if (!spriteColorLocked) {
                // The masks are built from three components, so their alpha is 1. Forcing alpha to
                // 1 lets Equals compare only RGB, and the original alpha is restored afterwards.
                color.a = 1.0f;

                // This overload does not expire effects; it reads the flags as
                // CheckedInFixedUpdate left them.
                if (IsActive(BuildingEffectType.PoisonCloud, currentFrame)) {
                    if (!color.Equals(poisonCloudColorMask)) {
                        color.r = poisonCloudColorMask.r;
                        color.g = poisonCloudColorMask.g;
                        color.b = poisonCloudColorMask.b;

                        changed = true;
                    }
                }
                else if (IsActive(BuildingEffectType.ReflectionBlink, currentFrame)) {
                    if (!color.Equals(reflectionBlinkColorMask)) {
                        color.r = reflectionBlinkColorMask.r;
                        color.g = reflectionBlinkColorMask.g;
                        color.b = reflectionBlinkColorMask.b;

                        changed = true;
                    }
                }
                else if (IsActive(BuildingEffectType.HighFlameBurn, currentFrame)) {
                    if (!color.Equals(highFlameBurnColorMask)) {
                        color.r = highFlameBurnColorMask.r;
                        color.g = highFlameBurnColorMask.g;
                        color.b = highFlameBurnColorMask.b;

                        changed = true;
                    }
                }
                else {
                    if (!color.Equals(neutralColorMask)) {
                        color.r = neutralColorMask.r;
                        color.g = neutralColorMask.g;
                        color.b = neutralColorMask.b;

                        changed = true;
                    }   
                }

                color.a = alpha;
            }


            if (changed) {
                BuildingSprite.Color = color;
            }
        }

        /// <summary>
        /// Uses the same priority as RecolorSprite. ReflectionBlink gets a border of 4 and the
        /// others 2, and SetBorder is called only when the border color differs.
        /// </summary>
        public void UpdateLifeBarBorder(HealthBar lifeBar, long currentFrame)
        {
            if (lifeBar == null) {
                return;
            }

            if (IsActive(BuildingEffectType.PoisonCloud, currentFrame)) {
                Color borderColor = lifeBar.BorderColor;

                if (!borderColor.Equals(poisonCloudLifeBarColor)) {
                    lifeBar.SetBorder(poisonCloudLifeBarBorder, poisonCloudLifeBarColor);
                }
            }
            else if (IsActive(BuildingEffectType.ReflectionBlink, currentFrame)) {
                Color borderColor = lifeBar.BorderColor;

                if (!borderColor.Equals(reflectionBlinkLifeBarColor)) {
                    lifeBar.SetBorder(reflectionBlinkLifeBarBorder, reflectionBlinkLifeBarColor);
                }
            }
            else if (IsActive(BuildingEffectType.HighFlameBurn, currentFrame)) {
                Color borderColor = lifeBar.BorderColor;

                if (!borderColor.Equals(highFlameBurnLifeBarColor)) {
                    lifeBar.SetBorder(highFlameBurnLifeBarBorder, highFlameBurnLifeBarColor);
                }
            }
            else {
                if (!lifeBar.BorderColor.Equals(neutralLifeBarColor)) {
                    lifeBar.SetBorder(neutralLifeBarBorder, neutralLifeBarColor);
                }
            }
        }


        public float GetShootingSpeedMod()
        {
            float mod = 1.0f;

            // Uses updateIfNeeded, so an expired PoisonCloud can be switched off here. With a
            // shooting speed of 0.5, an active poison gives 0.5.
            if (IsActive(BuildingEffectType.PoisonCloud, cachedCurrentFrame, true)) {
                mod *= poisonCloudShootingSpeed;
            }

            return mod;
        }

        /// <summary>
        /// No effect changes this, so it returns 1, as GetShootingDamageMod does.
        /// </summary>
        public float GetReceiveDamageMod()
        {
            float mod = 1.0f;
            
            return mod;
        }

        public float GetShootingDamageMod()
        {
            float mod = 1.0f;

            return mod;
        }

	}
}
