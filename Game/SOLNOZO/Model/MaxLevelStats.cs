using UnityEngine;


namespace SOLNOZO.Model {
	/// <summary>
	/// Max level stats. Holds the max level each building can be in each town hall level.
	/// </summary>
	public class MaxLevelStats 
	{
		private int [,] maxLevels = new int [44,15] ;
		public MaxLevelStats ()
		{
			
			
		}
		
		public int GetMaxLevel(int type, int townhallLevel)
		{
			return maxLevels[type, townhallLevel];
		}
		
		
		#region Package the entity
		
		/// <summary>
		/// Loads the max level stats from a text file.
		/// </summary>
		/// <returns>The max level stats.</returns>
		/// <param name="path">The resource path to the text file.</param>
		public static MaxLevelStats LoadFromResource(string path)
		{
			TextAsset res = Resources.Load(path) as TextAsset;
			return MaxLevelStats.Load(res.text);
		}
		
		/// <summary>
		/// Loads the max level stats from a text file.
		/// </summary>
		/// <returns>The max level stats.</returns>
		/// <param name="data">The file's content.</param>
		public static MaxLevelStats Load(string data)
		{
			MaxLevelStats retVal = new MaxLevelStats();
			
			//separate lines from the whole file
			string[] Lines = data.Split('\n');
			
			//take each line and setup the stats
			for (int i = 1; i < Lines.Length; i++) 
			{
				string line = Lines[i];
				string[] split = line.Split('\t');
				if (split != null && split.Length > 6) {
					int buildingType = int.Parse (split[1]);

					int max = 0;
					for (int type = 0; type < 14; type++)
					{
						//debug to check buildings without levels
						if (type + 2 >= split.Length || !int.TryParse (split[type + 2], out max))
							max = 0;

						retVal.maxLevels[buildingType, type + 1] = max;
					}
				}
			}
			return retVal;
		}
		#endregion Package the entity
	}
}
