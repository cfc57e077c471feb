using UnityEngine;
using System.Collections.Generic;

namespace SOLNOZO.Model {
	public class ItemSetStats
	{
		public enum SetType {Item=0,Skill};
		private static int maxWeek = 0;
		public static int MaxWeek
		{
			get
			{
				return maxWeek;
			}
		}
		
		int[] timing;
		int setId;
		string weekNameTag;
		string nameTag;
		SetType type;
		string pictureFileName;
		int specialAttackID;
		int bundleID;
		
		#region Package the entity
		
		public ItemSetStats()
		{

		}
		/// <summary>
		/// Loads the Item Set Definition stats from a text file.
		/// </summary>
		/// <returns>A list containing the ItemSetStats.</returns>
		/// <param name="path">The resource path to the text file.</param>
		public static List<ItemSetStats> LoadFromResource(string path)
		{
			TextAsset res = Resources.Load(path) as TextAsset;
			return ItemSetStats.Load(res.text);
		}
		
		
		/// <summary>
		/// Loads the Item Set Definition stats from a text file.
		/// </summary>
		/// <returns>A list containing the item set stats.</returns>
		/// <param name="data">Text file's content.</param>
		public static List<ItemSetStats> Load(string data)
		{
			List<ItemSetStats> retVal = new List<ItemSetStats>();
			
			//separate lines from the whole file
			string[] Lines = data.Split('\n');
			
			//take each line and setup the stats
			for (int i = 1; i < Lines.Length; i++) 
			{
				string line = Lines[i];
				string[] split = line.Split('\t');
				if (split != null && split.Length > 4)
				{
					ItemSetStats ks = new ItemSetStats();
					int index = 0;
					ks.setId = int.Parse(split[index++]);
					ks.weekNameTag = split[index++];
					ks.nameTag = split[index++];
					if(split[index++]=="item")
					{
						ks.type = SetType.Item;
					}else{
						ks.type = SetType.Skill;
					}
					if(split[index]!=null&&split[index]!=string.Empty)
					{
						string[] splitAux= split[index].Split(',');
						ks.timing=new int[splitAux.Length];
						for(int j=0;j<splitAux.Length;j++)
						{
							ks.timing[j]=int.Parse(splitAux[j]);
							if(ks.timing[j]>maxWeek)
							{
								maxWeek=ks.timing[j];
							}
						}
					}

					index++;

					ks.pictureFileName=split[index++];
					ks.specialAttackID=int.Parse(split[index++]);
					ks.bundleID=int.Parse(split[index++]);
					
					retVal.Add(ks);
				}
			}
			return retVal;
		}
		#endregion Package the entity
		
		#region getters
		
		public bool IsActive(int weekID)
		{
			if(timing!=null)
			{
				foreach(int week in timing)
				{
					if(week==weekID)
					{
						return true;
					}
				}
			}
			return false;
		}
		public string GetNameTag()
		{
			return "{"+nameTag+"}";
		}
		public int GetSetID()
		{
			return this.setId;
		}
		public string GetWeekNameTag()
		{
			return "{"+weekNameTag+"}";
		}
		public SetType GetSetType()
		{
			return this.type;
		}
		public string GetPictureFileName()
		{
			return this.pictureFileName;
		}
		public int GetSpecialAttackID()
		{
			return specialAttackID;
		}
		public int GetBundleID()
		{
			return bundleID;
		}
		#endregion
	}
}
