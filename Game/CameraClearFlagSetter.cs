/*
 * Requires a Camera component on its object and does nothing in Start.
 */
using UnityEngine;


[RequireComponent(typeof(Camera))]
public class CameraClearFlagSetter : MonoBehaviour {

	// Use this for initialization
	void Start ()
    {
    }
}
