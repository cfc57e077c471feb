/*
 * Holds a gift bonus's accepted flags together with its troop choice; the constructor keeps the
 * caller's list itself, not a copy.
 */
using System;
using System.Collections.Generic;

namespace SOLNOZO.Model {
	public class GiftBonusInfo {
		public List<Boolean> accepted;
		public Bonus.TroopChoice troopChoice;

		public GiftBonusInfo (List<Boolean> accepted, Bonus.TroopChoice troopChoice)
		{
			this.accepted = accepted;
			this.troopChoice = troopChoice;
		}
	}
}
