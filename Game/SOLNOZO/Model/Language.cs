/*
 * The languages the game's texts come in, in the order of the Dictionary table's columns.
 */
namespace SOLNOZO.Model
{
	public enum Language
	{
		English,
		French,
		Polish,
		Portuguese
	}
}
