/*
 * Gives one shared dictionary that reads the "ItemDictionary" resource the first time Instance is
 * read. Later reads return that same object.
 */
namespace SOLNOZO.Model {
	public class ItemDictionary : LanguageDictionary {
		private static ItemDictionary instance;

		private ItemDictionary() {
			LoadFromResource("ItemDictionary");
		}

		public static ItemDictionary Instance {
			get {
				if(instance == null) {
					instance = new ItemDictionary();
				}
				return instance;
			}
		}
	}
}
