/*
 * Fills Vars from the Flash player's FlashVars, joined by '|' and split at each entry's first '=':
 * "a=b=c" gives key "a" and value "b=c".
 */
using UnityEngine.Flash;

public class FlashVarLoader : VarLoader
{
	public FlashVarLoader()
	{
		// Get List of loader info each respresented as the string
		// "key=value"
		var strInfo = ActionScript.Expression<string>(
			"FlashVars.Join('|')",
			new object[0]);
		var tUrlParams = strInfo.Split('|');
		foreach (string info in tUrlParams)
		{
			int eq = info.IndexOf('=');
			if (eq < 0)
				continue;
			string key = info.Substring(0, eq);
			string val = info.Substring(eq + 1);
			this.Vars[key] = val;
		}
	}
}
