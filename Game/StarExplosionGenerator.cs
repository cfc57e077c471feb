/*
 * An empty component; its Start and Update do nothing.
 */
using UnityEngine;


public class StarExplosionGenerator : MonoBehaviour {
	
	#region Protected_Methods
	void Start () {
	}

	#region Update
	void Update () {
	}
	#endregion
	#endregion
}
