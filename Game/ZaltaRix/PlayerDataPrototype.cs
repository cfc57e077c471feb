/*
 * The player's data as the pause handler hands it to the synchronous save: it stands for the
 * player it was taken from. A player converts to it and it converts back, a null player giving a
 * null prototype, so "prototype != null" tells whether there is anything to save.
 */
using SOLNOZO.Model;

namespace ZaltaRix
{
	public class PlayerDataPrototype
	{
		private readonly Player player;

		private PlayerDataPrototype(Player player)
		{
			this.player = player;
		}

		public static implicit operator PlayerDataPrototype(Player player)
		{
			return player == null ? null : new PlayerDataPrototype(player);
		}

		public static implicit operator Player(PlayerDataPrototype prototype)
		{
			return prototype == null ? null : prototype.player;
		}
	}
}
