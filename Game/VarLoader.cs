using System;
using System.Collections.Generic;
using UnityEngine;

/**
 * Abstract class for all variable loaders (WebplayerVarLoader for WebPlayer)
 */

public abstract class VarLoader
{
	protected Dictionary<string, string> Vars;

	public VarLoader()
	{
		Vars = new Dictionary<string, string>();
	}

	/**
	 * Retrieves a variable that is in `Vars` and an empty string when it doesn't exist
	 */
	public string GetVar (string key)
	{
		return (Vars != null && Vars.ContainsKey (key) ? Vars[key] : string.Empty);
	}
}

public class WebplayerVarLoader :  VarLoader
{
	public  static string vars = "?b=1";
	public WebplayerVarLoader() 
	{
		string[] srcParts = Application.srcValue.Split(new char[] { '?' });
		string[] varPairs = srcParts.Length > 1 ? srcParts[1].Split('&') : new string[0];
		
		foreach (string pair in varPairs) 
		{
			
			if (pair.IndexOf('=') < 0)
				continue;
			string key = pair.Substring(0, pair.IndexOf('='));
			string value = pair.Substring(pair.IndexOf('=') + 1);
			
			Vars[key] = value;
		}
	}
}
