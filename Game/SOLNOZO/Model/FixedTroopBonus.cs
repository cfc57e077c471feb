/*
 * A troop bonus read from "type;troop;amount": always the same troop type, Amount of them.
 */
namespace SOLNOZO.Model
{
	public class FixedTroopBonus : TroopBonus
	{
		public FixedTroopBonus(string[] separatedString)
		{
			this.Troop = int.Parse(separatedString[1]);
			this.Amount = int.Parse(separatedString[2]);
		}
	}
}
