/*
 * Declares types shared across the game: a plain command record, enums for asset bundle ids, promo
 * and redeem results, pathfinding cells, building and troop effects, A/B groups, feature flags and
 * job scheduling, plus callback delegates and interfaces. These link request, combat, guild war
 * and social-login code. Apart from the two fields of Command, nothing here holds state or runs
 * logic, so changing a delegate or interface signature means changing every subscriber or
 * implementer to match. Several enums fix explicit numbers, and those numbers are what any cast to
 * int sees.
 */
using System;
using System.Collections.Generic;

public class Command
{
    /// <summary>
    /// Name of the command; it stays null until something assigns it.
    /// </summary>
    public string command;
    /// <summary>
    /// Starts as an empty list, so callers can add arguments without a null check.
    /// </summary>
    public List<string> args = new List<string>();
}

/// <summary>
/// Explicit values run downward from 99 to 95, so casting a member to int gives those numbers
/// rather than 0 to 4.
/// </summary>
public enum AsseetBundleHelper
{
    Stats = 99,
    Maps = 98,
    Changelog = 97,
    CrossPromotion = 96,
    PromoCode = 95,
}

public enum PromoCodeGifts
{
    /// <summary>
    /// Only member, with implicit value 0, so it is also the default value of the type.
    /// </summary>
    BoardGameContent,
}

public enum RedeemCodeStatus
{
    /// <summary>
    /// Numbering starts at 1, so default(RedeemCodeStatus), which is 0, matches no named status.
    /// </summary>
    Error = 1,
    WrongCode = 2,
    Activated = 3
}


#region Handlers

public delegate void OnFullscreenChange();
public delegate void MouseHandler();
public delegate void OnSceenIsEmpty();
public delegate void OnZoomOrTranslationStartedHandler();
public delegate void OnZoomOrTranslationFinishedHandler();

public delegate void OnConnectionFinished(bool success);
public delegate void OnAuthFinished(bool success, MobileAccountModificationRequest req);
    

public delegate void OnTargetChangedHandler(UnityEngine.Vector3 targetPosition, bool isMovePosition);
#endregion

#region CallbackHandler

#region Delegates

/// <summary>
/// Each completion delegate receives a request object of its own type, so handlers read results
/// from that object rather than from extra parameters.
/// </summary>
public delegate void OnAuthRequestCompleteHandler(AuthRequest req);
public delegate void OnGuildDataRequestCompleteHandler(GuildDataRequest req);
public delegate void OnLeagueDataRequestCompleteHandler(LeagueRequest req);
public delegate void OnGiftRequestCompleteHandler(GiftRequest req);
public delegate void OnHallOfFameDataRequestCompleteHandler(HallOfFameDataRequest req);
public delegate void OnServerInfoRequestCompleteHandler(ServerInfoRequest req);
public delegate void OnInAppPurchaseRequestCompleteHandler(InAppPurchaseRequest req);
public delegate void OnGuildQuestRequestCompleteHandler(GuildQuestRequest req);
public delegate void OnAchievementRewardRequestCompleteHandler(AchievementRewardRequest req);
public delegate void OnRegainTroopsRequestCompleteHandler(RegainTroopsRequest req);
public delegate void OnInstantRecruitmentRequestCompleteHandler(InstantRecruitmentRequest req);
public delegate void OnGuildGemRewardHelpRequestCompleteHandler(GuildGemRewardHelpRequest req);
public delegate void OnSpecialEventRequestCompleteHandler(SpecialEventRequest req);
#endregion

#region Delegate Implementors

public delegate void OnSpriteDownloaded(UnityEngine.GameObject oldSprite, UnityEngine.GameObject newSprite);
public delegate void OnAssetDownloaded(UnityEngine.GameObject obj, SOLNOZO.Model.Building building);

public delegate void OnTransactionFinishedHandler(TransactionsHelper helper);

#endregion

#endregion

#region NativeDialogModes
namespace NativeDialogModes
{
    public enum eModes
    {
        WEBVIEW_DIALOG_MODE,
        FAST_APP_SWITCH_SHARE_DIALOG,
    };
}
#endregion
#region TD

namespace SOLNOZO
{
    namespace Pathfinder
    {
        /// <summary>
        /// Members are not declared in numeric order, and Blocked and WallBreaker share 255. They
        /// compare equal, and casting 255 back cannot tell the two apart.
        /// </summary>
        public enum CellContent
        {
            Target = 1,
            Difficult = 20,
            Wall = 30,
            Easy = 10,
            EasyWall = 3,
            Building = 2,
            HardWall = 201,
            Blocked = 255,
            WallBreaker = 255,
        }

        /// <summary>
        /// Items are plain ints; Push and Peek hand back ints and Update takes one.
        /// </summary>
        public interface IPriorityQueue
        {
            int Push(int item);
            int Pop();
            int Peek();
            void Update(int i);
        }
    }

    namespace Model
    {
        /// <summary>
        /// ComparerHandler answers true or false for one value, while CompareDelegate maps one
        /// value to an int.
        /// </summary>
        public delegate bool ComparerHandler<T>(T comparer);
        public delegate int CompareDelegate<T>(T obj);


        public enum BuildingEffectType
        {
            PoisonCloud,
            ReflectionBlink,
            HighFlameBurn,
        }

        public enum TroopEffectType
        {
            Freeze,
            Slow,
            OnFire,
            Encourage,
            Immobilize,
            Panic,
            Invisible,
            Roar,
            Enforce,
            Berserk,
            Radiation,
            BloodRage,
            HealthRegen,
            AncientMist,
            AncientMistBlink,
            DvergarBuff,
            MinersTunnel,
            ArtifactReduction,
            ArtifactAttackSpeed,
            ArtifactDamage,
            ArtifactWalkSpeed,
            RadiationProtection,
            PoisonCloud,
            GuildFightHard,
            GuildFightMaster,
            ChronoTriggered,
            GuildQuestDamage,
            Reflection,
            Invincible,
        }

        public interface IAttackable
        {
            /// <summary>
            /// Has the same name and empty parameter list as object.GetType but returns int, so a
            /// public implementation hides object.GetType on the implementing class.
            /// </summary>
            int GetType();

            void ReceiveDamages(int hpDamage, bool applyModifiers = true);

            UnityEngine.Vector3 GetScreenPosition();

            Point GetMapPosition();

            bool IsFlying();

            bool IsAlive();
        }

        /// <summary>
        /// Declares IsFlying and int GetType with the same signatures as IAttackable, so a class
        /// implementing both interfaces satisfies each pair with one method.
        /// </summary>
        public interface IAttacker
        {
            float GetImpactShakeTime();
            void Attack(IAttackable target);
            int GetDamageRange();
            int GetShootingMaxHeight();
            int GetShootingStartingHeight();
            float GetWeaponSpeed();
            short GetImpactEffect();
            bool IsFlying();
            bool IsBuilding();
            BuildingStats.TargetType GetIAttackerTargetType();
            int GetType();
        }

        /// <summary>
        /// Every method returns void and hands its result to the Action argument, so callers must
        /// continue their work inside that callback instead of after the call.
        /// </summary>
        public interface IProvideGuildWarData
        {
            void GetWarDataAsync(GuildWar guildWar, Guild guild, System.Action<System.Collections.Generic.List<WarMember>> warMemberAction);

            void GetAllWarsInCurrentSeasonAsync(Guild guild, System.Action<System.Collections.Generic.List<GuildWar>> guildWarAction);

            void GetAllWarsInPreviousSeasonAsync(Guild guild, System.Action<System.Collections.Generic.List<GuildWar>> guildWarAction);

            void GetCurrentWarAsync(Guild guild, System.Action<GuildWar> guildWarAction);
        }

        public delegate void OnAchievementReward(int exp);
        public delegate void OnBattleFinishHandler();
        public delegate void OnBattleFinishStopSaveHandler();
        public delegate void OnBattleStartHandler();
        public delegate void OnBuildBuildingHandler(Building buildingBuilt);
        public delegate void OnCancelBuildingHandler(Building canceledBuilding);
        public delegate void OnDamageReceivedHandler();
        public delegate void OnDeleteBuildingHandler(Building buildingDeleted);
        public delegate void OnDestroyBuildingHandler(Building building);
        public delegate void OnEditModeChapterProgress(Chapter c);
        public delegate void OnExperienceGained(Building building, int exp);
        public delegate void OnGuildStatusChange();
        public delegate void OnHealedHandler(bool selfHealing);
        public delegate void OnHeroChangedHandler();
        public delegate void OnHeroTrainedHandler(Building heroThrone);
        public delegate void OnImmobilizeHandler(bool isImmobilized);
        public delegate void OnInsertTrainedTroopHandler(Building trainingCamp, Building finalContainer, Troop troop);
        public delegate void OnLevelUp(int level);
        public delegate void OnLootStolenHandler(int damages, int quantityLooted, BuildingStats.BuildingProductionType type);
        public delegate void OnRandomAbilityHandler(Troop.RandomAbility ability);
        public delegate void OnReceiveLootHandler();
        public delegate void OnReleaseTroopHandler();
        public delegate void OnTrainTroopHandler(Building sourceBuilding, int type);
        public delegate void OnUpgradeTroopHandler(UpgradeStats upgradeStat);
        public delegate void OnWarStatusChange();

        /// <summary>
        /// Exposes two read-only ints; implementers only need getters for Troop and Amount.
        /// </summary>
        public interface ITroopBulk
        {
            int Troop
            {
                get;
            }
            
            int Amount
            {
                get;
            }
        }
    }

}

#endregion
#region Utils

namespace AbTest
{
    /// <summary>
    /// Values run from 7 to 30 without gaps and start above zero, so default(Group) names no group.
    /// </summary>
    public enum Group
    {
        GemsConfirmationGroupA = 7, // Initial group A - old functionality
        GemsConfirmationGroupB = 8,

        FakeBattleGroupA = 9, // Old - same as first group
        FakeBattleGroupB = 10, // Fake experience
        FakeBattleGroupC = 11, // Fake Troops
        FakeBattleGroupD = 12, // Fake experience and Troops

        ForgeAndTutorialA = 13, // Initial group A - old functionality
        ForgeAndTutorialB = 14, // No forge
        ForgeAndTutorialC = 15, // No tutorial
        ForgeAndTutorialD = 16, // No forge & no tutorial
        
        NewAchievementsA = 17, // Initial group A - old functionality
        NewAchievementsB = 18, // New Achievements progress
        
        DiscountedPriceA = 19, // Initial group A - old functionality
        DiscountedPriceB = 20, // Discounted prices

        SimpleAchievementAnimA = 21,// Initial group A - old functionality
        SimpleAchievementAnimB = 22, // Simple animation with some new icons for Achievements.
        
        NoPopupsA = 23, // Initial group A - old functionality
        NoPopupsB = 24, // Completely no popups.
        NoPopupsC = 25,
        
        BonusOfferA = 26, // Initial group A - old functionality
        BonusOfferB = 27,// Bonus offer v1
        BonusOfferC = 28,// Bonus offer v2

        RealCurrency = 29,
        OldWars = 30,
    }
}
#endregion

/// <summary>
/// No explicit values, so members number 0 to 12 in declaration order; inserting one in the middle
/// shifts every later number.
/// </summary>
public enum Feature
{
    GemsConfirmation,
    FakeBattle,
    NoForge,
    NoTutorial,
    NewAchievements,
    DiscoutedPrices,
    SimpleAchievementAnim,
    ShowNoPopups,
    ShowNoSalesPopups,
    BonusOffer,
    BonusOfferV2,
    ShowRealCurrency,
    RunOldWars,
}

#region TDRemote

/// <summary>
/// CheckConnection and Authenticate report through callbacks rather than return values, and the
/// Authenticate callback also passes a MobileAccountModificationRequest.
/// </summary>
public interface ISocialPlatformConnector
{
    void CheckConnection(OnConnectionFinished onRequestComplete);
    void Authenticate(OnAuthFinished onRequestComplete);
    void Disconnect();
    string GetID();
}
#endregion

#region Jobs
public enum JobQueueType
{
    MainThread_Update,
    MainThread_FixedUpdate,
    Thread,
    
    /// <summary>
    /// Count equals the number of queue types above it (3), so it can size per-queue arrays; new
    /// queue types belong above it.
    /// </summary>
    Count
}

public enum JobState
{
    /// <summary>
    /// The explicit 0 makes None the value of any JobState field left unassigned.
    /// </summary>
    None = 0,
    Pending,
    Executing,
    Finished
}

/// <summary>
/// Listed from most to least urgent, so a lower numeric value means a higher priority; Count sits
/// after Low and equals 4.
/// </summary>
public enum JobPriority
{
    Critical,
    High,
    Normal,
    Low,
    
    Count
}
#endregion
