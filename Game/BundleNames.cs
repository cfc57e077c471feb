/*
 * Names of the asset bundles the loader treats apart from the others. The data bundle (the game's
 * tables) and the map bundle are named in the bundle list by their ids, written as numbers; they
 * follow the ids of the asset bundles, which run up to AssetBundlesStats.MAX_ID. android_data and
 * ios_data are the platform-named data bundles of the older bundle lists, matched by name.
 */
using SOLNOZO.Model;

public enum BundleNames
{
	android_data,
	ios_data,
	DataBundle = AssetBundlesStats.MAX_ID + 1,
	MapBundle = AssetBundlesStats.MAX_ID + 2
}
