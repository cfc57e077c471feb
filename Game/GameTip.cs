/*
 * Returns loading-tip keys {Loading_Tip_1} to {Loading_Tip_35} in random order without repeats,
 * and refills all 35 ids once the static list is empty.
 */
using System.Collections.Generic;
using UnityEngine;


public static  class GameTip {

    private const int TIPS_COUNT = 35;

    private static List<int> idsToUse = new List<int>();



    public static string GetNext()	{
		if (idsToUse.Count == 0) {
			RefillList();
		}

		int rand = Mathf.RoundToInt(Random.value * (idsToUse.Count-1));
		string params_tip = "{Loading_Tip_" + idsToUse[rand] + "}";
		idsToUse.RemoveAt(rand);
		return params_tip;
	}


	private static void RefillList() {
		for	(int i = 1; i <= TIPS_COUNT; i++) {
			idsToUse.Add(i);
		}
    }
}
