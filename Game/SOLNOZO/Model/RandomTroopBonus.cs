/*
 * A troop bonus read from "type;amount;troop;troop...": when it is read, one of the listed troop types
 * (empty fields skipped) is drawn at random and Amount troops of it are given.
 */
using System.Collections.Generic;

namespace SOLNOZO.Model
{
	public class RandomTroopBonus : TroopBonus
	{
		public RandomTroopBonus(string[] separatedString)
		{
			this.Amount = int.Parse(separatedString[1]);

			List<int> troops = new List<int>();
			for (int i = 2; i < separatedString.Length; i++)
			{
				if (!string.IsNullOrEmpty(separatedString[i]))
				{
					troops.Add(int.Parse(separatedString[i]));
				}
			}
			this.Troop = troops[UnityEngine.Random.Range(0, troops.Count)];
		}
	}
}
