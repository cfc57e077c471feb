/*
 * The impact effects of an attacker's shots: the index, in the map's explosion prefabs, that its
 * troop or building stats give through GetImpactEffect. Bullets treat two of them apart: three
 * explosions one after the other, and explosions scattered around the point of impact.
 */
namespace SOLNOZO.Model
{
	public static class AttackerStats
	{
		public static class ImpactEffect
		{
			public const short ThreeExplosions = 3;
			public const short Scattered = 4;
		}
	}
}
