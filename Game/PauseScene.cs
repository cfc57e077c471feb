/*
 * On start, runs GameManager's delayed edit-mode scene load as a coroutine.
 */
using UnityEngine;

public class PauseScene : MonoBehaviour 
{
	
	void Start() 
	{
		this.StartSecureCoroutine(GameManager.Instance.LoadEditModeSceneWithDelay( 1f,1f,1f,-4f,-1f ));
	}
}
