/*
 * Empty StoreKit listener and GUI manager component types with no members.
 */
using UnityEngine;

namespace Prime31
{
	public class StoreKitEventListener : MonoBehaviour
	{
	}

	public class StoreKitGUIManager : MonoBehaviourGUI
	{
	}

}
