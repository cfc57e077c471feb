/*
 * Turns an artifact's numeric special type into an effect object that can check whether it fits a
 * player and then apply it. FromId picks a nested subclass with fixed amounts. Callers use
 * CanActivate to see whether any of the effect fits and CanFullyActivate to see whether all of it
 * fits, then call OnActivate to change the player. Resource, troop and beer-to-gold effects report
 * through two static events shared by every instance, so one subscriber hears about activations
 * from all of them.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

using UnityEngine;

namespace SOLNOZO.Model
{
    /// <summary>
    /// Class represents special effects added by artifacts.
    /// </summary>
    public abstract class SpecialArtifactEffect
    {
        // Event called when the user has been added a troop from an artifact. 
        // Needed for the game 
        public static event OnInsertTrainedTroopHandler TroopTrainedEvent;

        // Event called when resources have been
        // added to the bank or defence till from an artifact.
        // Needed for the game.
        public static event System.Action<BuildingStats.BuildingProductionType, float> StoreResourcesEvent;
        
        /// <summary>
        /// Creates a new SpecialArtifactEffect based on the provided type.
        /// </summary>
        public static SpecialArtifactEffect FromId(int id)
        {
            // The int is cast straight to the enum, so an id with no matching case reaches default
            // and yields null, which callers must check.
            ArtifactSpecialStats.Type type = (ArtifactSpecialStats.Type)id;
            switch(type)
            {
                case ArtifactSpecialStats.Type.LeprechaunBucket:
					return new ResourceAddition(BuildingStats.BuildingProductionType.Gold, 100000);
                case ArtifactSpecialStats.Type.AbsynthFairy:
					return new ResourceAddition(BuildingStats.BuildingProductionType.Nectar, 500);
                case ArtifactSpecialStats.Type.CTAPigators:
					// The first argument is the troop type handed to each new Troop, the second
					// the number of troops added.
					return new TroopAddition(13, 3);
				case ArtifactSpecialStats.Type.CTARocketTortoise:
					return new TroopAddition(29, 3);
				case ArtifactSpecialStats.Type.CTADrekis:
					return new TroopAddition(27, 5);
				case ArtifactSpecialStats.Type.CTABonecrushers:
					return new TroopAddition(6, 8);
                case ArtifactSpecialStats.Type.Illuminati:
                    return new Illuminati();
                case ArtifactSpecialStats.Type.PhilosophersStone:
                    return new PhilosophersStone();
                case ArtifactSpecialStats.Type.Necronomicon:
                    return new Necronomicon();
                case ArtifactSpecialStats.Type.EngineersBox:
                    return new EngineersBox();

                default:
                    return null;
            }
        }

        /// <summary>
        /// Activate the special artifact effect.
        /// </summary>
        public abstract void OnActivate(Player playerData);

        /// <summary>
        /// Verifies if the special artifact can be activated.
        /// </summary>
        public virtual bool CanActivate(Player player)
        {
            // The base allows activation with no condition; subclasses narrow it.
            return true;
        }
        
        /// <summary>
        /// Verifies if the special artifact can be fully activated.
        /// (i.e. if you still will have room for something)
        /// </summary>
        public virtual bool CanFullyActivate(Player player)
        {
            // Defaults to CanActivate, so an effect with no partial case treats any allowed
            // activation as full.
            return CanActivate(player);
        }

        // Adds resources to the player
        private class ResourceAddition : SpecialArtifactEffect
        {
            private BuildingStats.BuildingProductionType m_resource;
            private int m_amount;

            public ResourceAddition(BuildingStats.BuildingProductionType resource, int amount) : base()
            {
                m_resource = resource;
                m_amount = amount;
            }

            public override void OnActivate(Player player)
            {
                // Computed before StoreCurrency so it measures the room left beforehand; e.g.
                // capacity 1000, holding 950, amount 500 gives 50, and the event reports 50 while
                // the full 500 is passed to StoreCurrency.
                float amountChanged = Mathf.Min(m_amount, player.GetResourceCapacity(m_resource) - player.GetResourceAmount(m_resource));

                player.StoreCurrency(m_resource, m_amount);

                // A static event with no subscribers is null, hence the check before raising it.
                if (StoreResourcesEvent != null)
                {
                    StoreResourcesEvent(m_resource, amountChanged);
                }
            }

            public override bool CanActivate(Player player)
            {
                // They can use this so long as they will not hit the resource cap, this is to prevent
                // them from losing troops.
                return (player.GetResourceCapacity(m_resource) > player.GetResourceAmount(m_resource));
            }

            public override bool CanFullyActivate(Player player)
            {
                // Equality passes: capacity 1000, holding 500, amount 500 gives 1000 >= 1000,
                // true.
                return (player.GetResourceCapacity(m_resource) >= player.GetResourceAmount(m_resource) + m_amount);
            }
        }

        private class TroopAddition : SpecialArtifactEffect
        {
            int m_troopType;
            int m_amount;

            public TroopAddition(int troopType, int amount) : base()
            {
                m_troopType = troopType;
                m_amount = amount;
            }

            public override void OnActivate(Player player)
            {
                // Each troop is stored on its own; a null result from StoreTroop skips the event
                // for that troop only, and the loop goes on to the rest.
                for (int i = 0; i < m_amount; i++)
                {
                    Troop troop = new Troop(m_troopType);
                    Building result = player.StoreTroop(troop, false);

                    // Report back to the controller that this happened.
					if (result != null && TroopTrainedEvent != null)
                    {
						TroopTrainedEvent (player.hallOfAncestors, result, troop);
                    }
                }
            }

            public override bool CanActivate(Player player)
            {
				TroopStats troopStat = WorldStats.GetInstance().GetTroopStats(m_troopType);
				// Checks boat room for a single troop only; e.g. capacity 20, used 18, size 2
				// passes even though three such troops would not fit.
				return  player.GetTotalBoatsCapacity() >= player.GetTotalStoredTroopsSpaceUsage() + troopStat.GetSize();
            }

            public override bool CanFullyActivate(Player player)
            {
				TroopStats troopStat = WorldStats.GetInstance().GetTroopStats(m_troopType);
                // Needs room for the whole batch: size 2 times 3 troops requires 6 free space.
                return player.GetTotalBoatsCapacity() >= player.GetTotalStoredTroopsSpaceUsage() + (troopStat.GetSize() * m_amount);
            }
        }

        private class Illuminati : SpecialArtifactEffect
        {
            private const int XP_TO_ADD = 100;

            public Illuminati() : base()
            {
            }

            public override void OnActivate(Player player)
            {
                // Every hero gets the XP whether or not it is already at its level cap; with no
                // heroes nothing changes.
                foreach(Hero hero in player.heroes)
                {
                    hero.AddXp(XP_TO_ADD);
                }
            }

            public override bool CanActivate(Player player)
            {
                // True as soon as one hero is below its cap; an empty hero list gives false.
                foreach(Hero hero in player.heroes)
                {
                    if(hero.GetLevel() < hero.GetHeroLevelCap())
                        return true;
                }
                return false;
            }

            public override bool CanFullyActivate(Player player)
            {
                foreach(Hero hero in player.heroes)
                {
                    // Example: Current level is 5, but the player has enough
                    // experience to be level 8. Therefore, if you use Illuminati
                    // he will have enough experience to level up twice automatically.

                    int totalCurrentExp = hero.GetExpForLevel(hero.GetLevel()) + hero.GetExp();
                    int expRequiredForCap = hero.GetExpForLevel(hero.GetHeroLevelCap());

                    // Fails if any single hero would pass the XP needed for its cap; e.g. 950
                    // total and 1000 needed gives 1050 > 1000, false. Landing exactly on the cap
                    // passes, and no heroes gives true.
                    if(totalCurrentExp + XP_TO_ADD > expRequiredForCap)
                        return false;
                }
                return true;
            }
        }

        private class PhilosophersStone : SpecialArtifactEffect
        {
            private const float PART_TO_CONVERT = 0.2f;

            public PhilosophersStone() : base()
            {
            }

            public override void OnActivate(Player player)
            {
                // Integer division drops the remainder: 12 beer converts 2, and under 5 beer
                // converts 0.
                int beerToConvert = player.GetBeer() / 5;

                // Measured before storing, as in ResourceAddition, so the event reports only the
                // gold that had room.
                float amountChanged = Mathf.Min(beerToConvert, player.GetResourceCapacity(BuildingStats.BuildingProductionType.Gold) - player.GetResourceAmount(BuildingStats.BuildingProductionType.Gold));

                // Beer is spent before gold is stored, one gold for each beer taken.
                player.SpendCurrency(BuildingStats.BuildingProductionType.Beer, beerToConvert);
                player.StoreCurrency(BuildingStats.BuildingProductionType.Gold, beerToConvert);

                if (StoreResourcesEvent != null)
                {
                    StoreResourcesEvent(BuildingStats.BuildingProductionType.Gold, amountChanged);
                }
            }

            public override bool CanActivate(Player player)
            {
                // Needs some beer and some free gold room; zero beer or a full gold store blocks
                // use.
                return player.GetBeer() > 0 && player.GetGoldCapacity() > player.GetGold();
            }

            public override bool CanFullyActivate(Player player)
            {
                // Estimates the converted amount as beer times 0.2 rounded, e.g. 12 beer gives 2.4
                // rounded to 2, and requires the resulting gold to stay strictly below capacity.
                return CanActivate(player) && player.GetGoldCapacity() > (player.GetGold() + Mathf.RoundToInt(player.GetBeer() * PART_TO_CONVERT));
            }
        }

        private class Necronomicon : SpecialArtifactEffect
        {
            private const int ZOMBIES_AMOUNT = 5;

            public Necronomicon() : base()
            {
            }

            public override void OnActivate(Player player)
            {
                for (int i = 0; i < ZOMBIES_AMOUNT; ++i)
                {
                    // Each troop is type 14, stored with StoreGuildTroop, whose space the checks
                    // below measure against defense capacity.
                    player.StoreGuildTroop(new Troop(14));
                }
            }

            public override bool CanActivate(Player player)
            {
                return player.GetDefenseCapacity() > player.GetGuildTroopsSpaceUsed();
            }

            public override bool CanFullyActivate(Player player)
            {
                // Counts each of the five troops as one unit of space: capacity 10 with 5 used
                // passes, 6 used fails.
                return player.GetDefenseCapacity() >= player.GetGuildTroopsSpaceUsed() + ZOMBIES_AMOUNT;
            }
        }

        private class EngineersBox : SpecialArtifactEffect
        {
            private const int REARMS_ADDED = 3;

            public EngineersBox() : base()
            {
            }

            public override void OnActivate(Player player)
            {
                // Adds to every trap with no upper bound here; CanFullyActivate is where the
                // maximum is checked.
                foreach(Building trap in player.GetTraps())
                {
                    trap.LivesCounter += REARMS_ADDED;
                }
            }

            public override bool CanActivate(Player player)
            {
                // The call runs before the field is read, so the answer comes from the player's
                // state after that call.
                player.ObtainTrapsRearmInformation();
                return player.trapsAutoRearmAvailable;
            }

            public override bool CanFullyActivate(Player player)
            {
                foreach(Building trap in player.GetTraps())
                {
                    // Any one trap that would go over Building.TRAPS_AUTO_REARM_MAX fails the
                    // check; e.g. with a maximum of 5, a counter of 3 becomes 6 and fails. No
                    // traps gives true.
                    if(trap.LivesCounter + REARMS_ADDED > Building.TRAPS_AUTO_REARM_MAX)
                        return false;
                }
                return true;
            }
        }

        private class PandoraBox : SpecialArtifactEffect
        {
            public PandoraBox() : base()
            {
            }

            public override void OnActivate(Player playerData)
            {
                Debug.LogWarning("PandoraBox not implemented!");
            }
        }

        private class LumberjacksLog : SpecialArtifactEffect
        {
            public LumberjacksLog() : base()
            {
            }

            public override void OnActivate(Player playerData)
            {
                Debug.LogWarning("LumberjacksLog not implemented!");
            }
        }

        private class GiantsStomp : SpecialArtifactEffect
        {
            public GiantsStomp() : base()
            {
            }

            public override void OnActivate(Player playerData)
            {
                Debug.LogWarning("GiantsStomp not implemented!");
            }
        }

        private class LockNLoad : SpecialArtifactEffect
        {
            public LockNLoad() : base()
            {
            }

            public override void OnActivate(Player playerData)
            {
                Debug.LogWarning("LockNLoad not implemented!");
            }
        }

        private class EngineeringForDummies : SpecialArtifactEffect
        {
            public EngineeringForDummies() : base()
            {
            }

            public override void OnActivate(Player playerData)
            {
                Debug.LogWarning("EngineeringForDummies not implemented!");
            }
        }

        private class StatueOfLiberty : SpecialArtifactEffect
        {
            public StatueOfLiberty() : base()
            {
            }

            public override void OnActivate(Player playerData)
            {
                // There is no CanActivate override, so the base lets this effect run at any time.
                playerData.AddProtection(8 * 60 * 60 * 1000);
            }
        }
    }
}
