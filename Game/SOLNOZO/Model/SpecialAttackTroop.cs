/*
 * Builds a summoned battle troop whose health and damage come from its special attack stats and
 * from the level given by GetLevel, and which drains its own health over time. The constructor
 * reads a different slice of stat values for each of the three supported troop types. ReduceHealth
 * first counts down a protection period and then removes a fixed share of max HP per call.
 * PrepareToDie restarts that countdown with a random period and full removal.
 */
using UnityEngine;
using ZenbeRio;
using DalviVan.SecureTypes;
using SOLNOZO.Helpers;
namespace SOLNOZO.Model {
	public class SpecialAttackTroop : Troop {
		private IntProtected maxHP;
		private IntProtected shootingDamage;
		private SecureInt selfProtectionInFrames;
		private SecureFloat selfHPReductionPercents;
		private bool readyToDie = false;

		public SpecialAttackTroop(int type, SpecialAttackStats stats, Hero hero, bool itemAttack) : base(type) {
			// With no stats or hero, or with any other troop type, the fields stay unset, and the
			// getters fall back to 1 HP and 0 damage.
			if( stats == null || hero == null ) {
				return;
			}

			if(type == TroopStats.TROOP_TYPE_SIEGECANNON){
				// Stat values come as seconds and per-second shares and are converted here to
				// frames and per-frame shares. Values 2 to 5 are the health coefficients, and
				// values 6 onward are the damage coefficients.
				selfProtectionInFrames = (SecureInt)Mathf.RoundToInt((float)stats.GetValue(0)*WorldStats.FRAME_NUMBER_FOR_1000MS);
				selfHPReductionPercents = (SecureFloat)((float)stats.GetValue(1)/WorldStats.FRAME_NUMBER_FOR_1000MS);
				
				double[] maxHPEquation = GetPolynomial(stats, 2, 5);
				double[] shootingDamageEquation = GetTrailingPolynomial(stats, 6);
				
				this.maxHP = new IntProtected(Mathf.RoundToInt((float)MathUtilities.Horner(maxHPEquation, GetLevel( itemAttack, hero ))));
				this.shootingDamage = new IntProtected(Mathf.RoundToInt((float)MathUtilities.Horner(shootingDamageEquation, GetLevel( itemAttack, hero ))));
			}
			else if(type == TroopStats.TROOP_TYPE_LOKI_CLONE) {
				selfProtectionInFrames = (SecureInt)Mathf.RoundToInt((float)stats.GetValue(1)*WorldStats.FRAME_NUMBER_FOR_1000MS);
				selfHPReductionPercents = (SecureFloat)((float)stats.GetValue(2)/WorldStats.FRAME_NUMBER_FOR_1000MS);
				
				// The clone's health is a share of the hero's own max HP, and the clone deals no
				// damage.
				this.maxHP = new IntProtected(Mathf.RoundToInt( hero.GetMaxHP() * (float)stats.GetValue(3)));
				this.shootingDamage = new IntProtected(0);
			}
			else if(type == TroopStats.TROOP_TYPE_HEL_ZOMBIE) {
				// Uses the siege cannon's layout shifted by four places: protection and reduction
				// at 4 and 5, health from 6 to 9, and damage from 10 onward.
				selfProtectionInFrames = (SecureInt)Mathf.RoundToInt((float)stats.GetValue(4)*WorldStats.FRAME_NUMBER_FOR_1000MS);
				selfHPReductionPercents = (SecureFloat)((float)stats.GetValue(5)/WorldStats.FRAME_NUMBER_FOR_1000MS);

				double[] maxHPEquation = GetPolynomial(stats, 6, 9);
				double[] shootingDamageEquation = GetTrailingPolynomial(stats, 10);

				this.maxHP = new IntProtected(Mathf.RoundToInt((float)MathUtilities.Horner(maxHPEquation, GetLevel( itemAttack, hero ))));
				this.shootingDamage = new IntProtected(Mathf.RoundToInt((float)MathUtilities.Horner(shootingDamageEquation, GetLevel( itemAttack, hero ))));
			}
		}

		public override int GetMaxHP() {
			return maxHP == null ? 1 : maxHP.Get();
		}

		public override int GetShootingDamages() {
			return shootingDamage == null ? 0 : shootingDamage.Get();
		}
		
		/// <summary>
		/// Takes every value from firstArgumentId through the last one.
		/// </summary>
		protected double[] GetTrailingPolynomial(SpecialAttackStats stats, int firstArgumentId) {
			double[] ret = new double[stats.GetValuesCount()-firstArgumentId];
			
			for (int i=0; i<ret.Length; i++) {
				ret[i] = stats.GetValue(firstArgumentId+i);
			}
			
			return ret;
		}
		
		/// <summary>
		/// Both bounds are inclusive, so 2 and 5 give four values.
		/// </summary>
		protected double[] GetPolynomial(SpecialAttackStats stats, int firstArgumentId, int lastArgumentId) {
			double[] ret = new double[lastArgumentId-firstArgumentId+1];
			
			for (int i=0; i<ret.Length; i++) {
				ret[i] = stats.GetValue(firstArgumentId+i);
			}
			
			return ret;
		}

		public static int GetSpecialAttackId(int troopType) {
			if(troopType == TroopStats.TROOP_TYPE_SIEGECANNON){
				return 10;
			}
			else if(troopType == TroopStats.TROOP_TYPE_LOKI_CLONE) {
				return 15;
			}
			else if(troopType == TroopStats.TROOP_TYPE_HEL_ZOMBIE) {
				return 17;
			}
			// -1 marks a troop type that has no special attack.
			return -1;
		}

		public static SpecialAttackStats GetSpecialAttackStats(int troopType) {
			return WorldStats.GetInstance().GetSpecialAttackStats( GetSpecialAttackId(troopType) );
		}

		public void ReduceHealth() {
			if( (int)selfProtectionInFrames > 0 ) {
				selfProtectionInFrames = (SecureInt)((int)selfProtectionInFrames - 1);
			} else {
				// If FRAME_NUMBER_FOR_1000MS were 20 and the stat were 0.2 per second, the share
				// would be 0.01 per frame, so a 500 HP troop would lose 5 HP per call.
				ReceiveDamages( Mathf.RoundToInt( maxHP.Get() * (float)selfHPReductionPercents ), false );
			}
		}

		/// <summary>
		/// Only the first call has any effect. After the new random protection runs out, each
		/// ReduceHealth call deals the full max HP.
		/// </summary>
		public void PrepareToDie() {
			if(readyToDie) {
				return;
			}
			
			readyToDie = true;
			
			selfProtectionInFrames = (SecureInt)Mathf.RoundToInt((float)GetNextRandom(Troop.RandType.General)*WorldStats.FRAME_NUMBER_FOR_1000MS);
			selfHPReductionPercents = (SecureFloat)1.0f;
		}

		/// <summary>
		/// An item attack uses the average level of the hero's equipped items instead of the hero's
		/// own level.
		/// </summary>
		protected int GetLevel( bool itemAttack, Hero hero ) {
			return itemAttack ? hero.GetEquippedItemsAverageLevel() : hero.GetLevel();
		}
	}
}
