/*
 * Works out which troops a player gets back after a battle, paid for from a beer budget.
 * CalculateRegainTroops prices the troops that were used, scales that price by a percentage taken
 * from RegainTroopsStats, and caps it with the town hall limit from RegainTroopsMaxBeer.
 * TroopsRegainList then rotates the used troop types from an offset, and RegainedTroops spends the
 * budget across the first types in that order, widening to more types when it stalls. The random
 * values are passed in by the caller.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace SOLNOZO.Model
{
    public class RegainTroopsLogic
    {
        public RegainTroopsLogic()
        {
            
        }
        /// <summary>
        /// Checks if any troops were regained
        /// </summary>
        /// <param name="player">check the player</param>
        /// <returns>false if no troops are regained</returns>
        public static bool CheckRegainTroop(Player player, int randomToRegain)
        {
            // A roll of zero means no regain. Any other roll regains troops only if the stats
            // table maps it to a positive percentage.
            if (randomToRegain == 0)
            {
                return false;
            }
            int actualProcent = WorldStats.GetInstance().GetRegainTroopsStats().RegainedTroopsProcent(randomToRegain);
            if (actualProcent > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Method will calculate how many troops will be regain
        /// </summary>
        /// <returns>List of troops. It will contain type of troop and amount of troops.</returns>
        public static Dictionary<int,int> CalculateRegainTroops(Dictionary<int,int>troopsUsed,int randomChance, int randomNumberOfTypes ,Player player)
        {
            int beerMax = WorldStats.GetInstance().GetRegainTroopsMaxBeer().MaxBeer(player.GetTownhallLevel());
            // Example: troops costing 1000 beer with a rolled 30 percent give 300, and a town hall
            // cap of 250 lowers the budget to 250. Dividing by 100f keeps the fraction until the
            // result is rounded.
            int beerToSendBack = Mathf.RoundToInt(GetRegainTroopsCost(troopsUsed, player) * (WorldStats.GetInstance().GetRegainTroopsStats().RegainedTroopsProcent(randomChance) / 100f));
            if (beerMax < beerToSendBack)
            {
                beerToSendBack = beerMax;
            }
            // The same randomChance value that picked the percentage also sets the rotation offset
            // for the troop order.
            Dictionary<int, int> troopsList = TroopsRegainList(troopsUsed, randomChance);
            return RegainedTroops(troopsList, beerToSendBack,randomNumberOfTypes, player);
        }


        /// <summary>
        /// Method returns price 
        /// of troops used in given battle context.
        /// </summary>
        static int GetRegainTroopsCost(Dictionary<int,int> troopsUsed, Player player)
        {
            int beerCost = 0;
            int necterCost = 0;
            foreach(KeyValuePair<int, int> kvp in troopsUsed)
            {
                TroopStats ts = WorldStats.GetInstance().GetTroopStats(kvp.Key);
                if (ts.IsNectarTavernUnit() == true)
                {
                    necterCost = necterCost + player.GetTroopUpgrade(kvp.Key).GetTrainingCost() * kvp.Value;
                }
                else
                {
                    beerCost = beerCost + player.GetTroopUpgrade(kvp.Key).GetTrainingCost() * kvp.Value;
                }
            }

            // Units trained with nectar count ten times their training cost, so both kinds of
            // troop add up in beer terms.
            return beerCost + necterCost * 10;
        }

       
        /// <summary>
        /// Copies the used troops with their counts unchanged, rotated so that the type at position
        /// startingPointHelper modulo the number of types comes first.
        /// </summary>
        static Dictionary<int,int> TroopsRegainList(Dictionary<int,int> troopsUsed,int startingPointHelper)
        {
            Dictionary<int, int> troopsToAdd = new Dictionary<int, int>();
            List<int> troops = new List<int>();
            foreach(int type in troopsUsed.Keys)
            {
                troops.Add(type);
            }
            int startHelper = startingPointHelper;
            if (troops.Count > 0)
            {
                for (int i = 0; i < troops.Count; i++)
                {
                    int whatTroopType = i + startHelper;
                    if (whatTroopType >= troops.Count)
                    {
                        // This reduces the index modulo the count. With three types and an offset
                        // of 4, i = 0, 1, 2 gives 4, 5, 6, which reduce to 1, 2, 0, so the order
                        // becomes second, third, first.
                        whatTroopType = whatTroopType - troops.Count * (whatTroopType / troops.Count);
                    }

                    // A negative offset gives negative indices for the first few values of i, and
                    // those types are left out of the result.
                    if (whatTroopType > -1)
                    {
                        troopsToAdd.Add(troops[whatTroopType], troopsUsed[troops[whatTroopType]]);
                    }
                }
            }

            return troopsToAdd;
        }

        /// <summary>
        /// Spends the budget in passes over the first randomNumberOfUnits types, subtracting
        /// granted units from troopsList. The starting count must not exceed the number of types,
        /// because each pass indexes troops with it.
        /// </summary>
        static Dictionary<int, int> RegainedTroops(Dictionary<int, int> troopsList, int beerAmount,int randomNumberOfUnits ,Player player)
        {
            Dictionary<int, int> troopsToRegain = new Dictionary<int, int>();

            
            int beerToSpend = beerAmount;
            int numberOfTroopsRegained = randomNumberOfUnits;
            List<int> troops = new List<int>();
            foreach(int type in troopsList.Keys)
            {
                troops.Add(type);
            }

            while (beerToSpend > 0)
            {
                bool troopsAdded = false;
                for (int i = 0; i < numberOfTroopsRegained; i++)
                {
                    if (beerToSpend <= 0)
                    {
                        break;
                    }
                    int troopType = troops[i];
    
                    if (troopsList[troopType] > 0)
                    {
                        int cost = GetTroopCost(troopType, player);
                        // These three types are regained in batches of up to five, or fewer if
                        // fewer remain. Every other type is regained one unit at a time.
                        if (troopType == TroopStats.TROOP_TYPE_ARCHER || troopType == TroopStats.TROOP_TYPE_WARRIOR || troopType == TroopStats.TROOP_TYPE_FAIRIES)
                        {
                            int weWillAdd = 5;
                            if (troopsList[troopType] < weWillAdd)
                            {
                                weWillAdd = troopsList[troopType];
                            }
                            // When only one type is in play, the batch is granted even if it costs
                            // more than what is left. The budget can then drop below zero, and the
                            // loop ends.
                            if (cost * weWillAdd <= beerToSpend || numberOfTroopsRegained == 1)
                            {
                                beerToSpend = beerToSpend - cost * weWillAdd;
                                troopsList[troopType] = troopsList[troopType] - weWillAdd;
                                AddTroopsToList(troopsToRegain, troopType, weWillAdd);
                                troopsAdded = true;
                            }
                            else
                            {
                                // Otherwise, as many units as the remaining beer fully pays for
                                // are granted. With a cost of 40 and 130 beer left, that is 3
                                // units, leaving 10.
                                int howMuch = beerToSpend / cost;
                                if (howMuch > 0)
                                {
                                    beerToSpend = beerToSpend - cost * howMuch;
                                    troopsList[troopType] = troopsList[troopType] - howMuch;
                                    AddTroopsToList(troopsToRegain, troopType, howMuch);
                                    troopsAdded = true;
                                }
                            }
                        }
                        else if (cost <= beerToSpend || numberOfTroopsRegained == 1)
                        {

                            beerToSpend = beerToSpend - cost;
                            troopsList[troopType] = troopsList[troopType] - 1;
                            AddTroopsToList(troopsToRegain, troopType, 1);
                            troopsAdded = true;
                        }

                    }  
                }

                // A pass that granted nothing widens the search to one more type, but only while
                // at least half the budget is still unspent. The loop stops once every type is
                // included or once more than half has been spent. Example: from 300, having 200
                // left gives a ratio of 1.5 and widens, while 100 left gives 3 and stops.
                if (!troopsAdded && beerToSpend > 0)
                {
                    if ((beerAmount / (float)beerToSpend) <= 2)
                    {
                        numberOfTroopsRegained++;
                        if (numberOfTroopsRegained > troops.Count)
                        {
                            beerToSpend = 0;
                        }
                    }
                    else
                    {
                        beerToSpend = 0;
                    }
                }              
            }

            return troopsToRegain;
        }

        /// <summary>
        /// Adds to an existing entry or creates a new one, then returns the dictionary it was
        /// given.
        /// </summary>
        static Dictionary<int,int> AddTroopsToList(Dictionary<int,int> resultList, int troop, int amount)
        {
            if (resultList.ContainsKey(troop))
            {
                resultList[troop] = resultList[troop] + amount;
            }
            else
            {
                resultList.Add(troop, amount);
            }

            return resultList;
        }


        /// <summary>
        /// Returns the price of one unit in beer terms, with nectar units scaled by
        /// WorldStats.NECTAR_TO_BEER_MODIFIER.
        /// </summary>
        static int GetTroopCost(int troop, Player player)
        {
          
            int goldCost = 0;
            int necterCost = 0;
            TroopStats ts = WorldStats.GetInstance().GetTroopStats(troop);
            if (ts.IsNectarTavernUnit() == true)
            {
                necterCost = necterCost + player.GetTroopUpgrade(troop).GetTrainingCost();
            }
            else
            {
                goldCost = goldCost + player.GetTroopUpgrade(troop).GetTrainingCost();
            }


            return goldCost + necterCost * WorldStats.NECTAR_TO_BEER_MODIFIER;
        }
    }
}
