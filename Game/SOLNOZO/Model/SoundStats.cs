/*
 * Reads a tab-separated text table mapping sound indices to resource file names and volume
 * factors; an index with no row gives a null file name and a volume of 1.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace SOLNOZO.Model
{
	public class SoundStats
	{
		Dictionary<int,string> filename = new Dictionary<int, string>();
		Dictionary<int,float> volume 	= new Dictionary<int, float>();
		
		public SoundStats ()
		{
		}
		
		public string GetFilename(int index)
		{
			if(filename.ContainsKey(index))
			{
				return filename[index];
			}
			return null;
		}
		
		public float GetVolume(int index)
		{
			if(volume.ContainsKey(index))
			{
				return volume[index];
			}
			return 1.0f;
		}
		
		public static SoundStats LoadFromResource(string path)
		{
			TextAsset data = Resources.Load(path) as TextAsset;
			return Load(data.text);
		}
		
		public static SoundStats Load(string data)
		{
			string[] rows = data.Split('\n');
			
			SoundStats s = new SoundStats();
						
			// Row 0 is skipped as a header.
			for(int i = 1; i < rows.Length; i++)
			{
				var row = rows[i];
				var columns = row.Split('\t');
				// Rows with fewer than two columns, such as an empty line after the final newline,
				// are ignored.
				if(columns != null && columns.Length > 1)
				{
					
					// populate dictionary
					s.filename.Add(Int32.Parse(columns[0]), columns[1]);
					s.volume.Add(Int32.Parse(columns[0]), float.Parse(columns[2]));
				}
			}
			
			return s;
		}
	}
}
