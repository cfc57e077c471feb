using UnityEngine;


namespace SOLNOZO.Model {
	/// <summary>
	/// Max quantity stats. Holds the max quantity of each building in each town hall level.
	/// </summary>
	public class MaxQuantityStats 
	{
		private int [,] maxQuanties = new int [44,15] ;
		public MaxQuantityStats ()
		{
			
			
		}
		
		public int GetMaxQuantity(int type, int townhallLevel)
		{
			return maxQuanties[type, townhallLevel];
		}
		
		
		#region Package the entity
		
		/// <summary>
		/// Loads the max quantity stats from a text file.
		/// </summary>
		/// <returns>The max quantity stats.</returns>
		/// <param name="path">The resource path to the text file.</param>
		public static MaxQuantityStats LoadFromResource(string path)
		{
			TextAsset res = Resources.Load(path) as TextAsset;
			return MaxQuantityStats.Load(res.text);
		}
		
		/// <summary>
		/// Loads the max quantity stats from a text file.
		/// </summary>
		/// <returns>The max quantity stats.</returns>
		/// <param name="data">The file's content.</param>
		public static MaxQuantityStats Load(string data)
		{
			MaxQuantityStats retVal = new MaxQuantityStats();
			
			//separate lines from the whole file
			string[] Lines = data.Split('\n');
			
			//take each line and setup the stats
			for (int i = 1; i < Lines.Length; i++) 
			{
				string line = Lines[i];
				string[] split = line.Split('\t');
				if (split != null && split.Length > 10) {
					int buildingType = int.Parse (split[1]);
					
					int max = 0;
					for (int type = 0; type < 14 && type + 2 < split.Length; type++)
					{
						//debug to check buildings without levels
						if (!int.TryParse (split[type + 2], out max))
							max = 0;
						
						retVal.maxQuanties[buildingType, type + 1] = max;
					}
				}
			}
			return retVal;
		}
		#endregion Package the entity
	}
}
