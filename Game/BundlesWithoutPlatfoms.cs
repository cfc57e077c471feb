/*
 * Ids of the asset bundles that are the same for every platform: the cross-promotion images, the
 * promo code images and the news images. Like every bundle they are named in the bundle list by
 * their id, written as a number, and downloaded through ResourceManager.ConcatBundleName; the ids
 * follow those of the data and map bundles (BundleNames).
 */
public static class BundlesWithoutPlatfoms
{
	public const int CROSSPROMO = (int)BundleNames.MapBundle + 1;
	public const int PROMO_CODE = (int)BundleNames.MapBundle + 2;
	public const int NEWS_RESOURCE_BUNDLE = (int)BundleNames.MapBundle + 3;
}
