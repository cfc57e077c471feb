/*
 * Each sheet row gives a minimum and a maximum polynomial for an item attribute's value by level,
 * evaluated with MathUtilities.Horner. Load skips the header row, accepts rows with more than 3
 * cells, ignores the first two columns, and reads the coefficients from columns 2 and 3. List
 * positions follow the order of accepted rows.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using DalviVan.SecureTypes;

namespace SOLNOZO.Model
{
	public class ItemAttributesStats
	{
	
		double[] minValueCoeffs;
		double[] maxValueCoeffs;
	
		public ItemAttributesStats()
		{
		}
		
		public float GetMinimumValue(double level)
		{
			// The level is a double, so fractional levels are evaluated as given, and the result
			// is narrowed to float.
			return (float)MathUtilities.Horner(minValueCoeffs, level);
		}
		
		public float GetMaximumValue(double level)
		{
			return (float)MathUtilities.Horner(maxValueCoeffs, level);
		}


		public static List<ItemAttributesStats> LoadFromResource(string path)
		{
			TextAsset dat = Resources.Load(path) as TextAsset;
			
			return Load(dat.text);
		}
		
		public static List<ItemAttributesStats> Load(string data)
		{
			List<ItemAttributesStats> forgeStats = new List<ItemAttributesStats>();
			
			string[] lines = data.Split(new char[]{'\n'});
			string[] values;
			
			for(int i = 1 ; i < lines.Length ; i++)
			{
				string line = lines[i];
				
				values = line.Split(new char[]{'\t'});
				
				if (values != null && values.Length > 3)
				{
					ItemAttributesStats item = new ItemAttributesStats();
					
					// Columns 0 and 1 are not read, and reading starts at column 2.
					int index = 2;
					item.minValueCoeffs	    	 = MathUtilities.ReadCoeffictients(values[index++]);
					item.maxValueCoeffs	    	 = MathUtilities.ReadCoeffictients(values[index++]);
					
					forgeStats.Add(item);
				}
			}
			
			return forgeStats;
		}
	}
}
