/*
 * Maps numeric ids to lowercased action and object names read from a tab-separated table. Two id
 * ranges are each collapsed onto a single shared entry before lookup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SOLNOZO.Model
{
	public class OpenGraphStats
	{
		private const int LEVEL_ID_LOWER_LIMIT      = 300;
		private const int LEVEL_ID_UPPER_LIMIT      = 600;
		private const int LEAGUE_REWARD_ID_LOWER_LIMIT = 860;
		private const int LEAGUE_REWARD_ID_UPPER_LIMIT = 900;
		private Dictionary<int, string> actionNames = new Dictionary<int, string>();
	    private Dictionary<int, string> objectNames = new Dictionary<int, string>();
		/// <summary>
		/// Returns null when the normalized id has no entry.
		/// </summary>
		public string GetActionNameForId(int id)
		{
	        return this.actionNames.ContainsKey(CheckForSpecialCase(id)) ? this.actionNames[CheckForSpecialCase(id)] : null;
		}

	    public string GetObjectNameForId(int id)
	    {
	        return this.objectNames.ContainsKey(CheckForSpecialCase(id)) ? this.objectNames[CheckForSpecialCase(id)] : null;
	    }

	    /// <summary>
	    /// Ids strictly between 300 and 600 map to 300, and ids strictly between 860 and 900 map to
	    /// 860; the bounds map to themselves. Example: 450 looks up 300, and 600 looks up 600.
	    /// </summary>
	    private int CheckForSpecialCase(int id)
	    {
	        if(id > LEVEL_ID_LOWER_LIMIT && id < LEVEL_ID_UPPER_LIMIT)
	        {
	            return LEVEL_ID_LOWER_LIMIT;
	        }
	        else if(id > LEAGUE_REWARD_ID_LOWER_LIMIT && id < LEAGUE_REWARD_ID_UPPER_LIMIT)
	        {
	            return LEAGUE_REWARD_ID_LOWER_LIMIT;
	        }

	        return id;
	    }
	    
	    public static OpenGraphStats Load (string data)
	    {
	        OpenGraphStats retVal = new OpenGraphStats();

	        //separate lines from the whole file
	        string[] Lines = data.Split('\n');

	        //take each line and setup the stats
	        for (int i = 1; i < Lines.Length; i++)
	        {
	            string line = Lines[i];
	            string[] split = line.Split('\t');
	            if (split != null && split.Length > 1)
	            {
	                int _index = 0;
	                int id = int.Parse(split[_index++]);
	                // Trim also strips a trailing carriage return from CRLF files.
	                string actionName = split[_index++].Trim().ToLower();
	                string objectName = split[_index++].Trim().ToLower();

	                // Dictionary.Add throws on a repeated id, so each id may appear only once in
	                // the table.
	                retVal.actionNames.Add(id, actionName);
	                retVal.objectNames.Add(id, objectName);
	            }
	        }
	        return retVal;
	    }
	}
}
