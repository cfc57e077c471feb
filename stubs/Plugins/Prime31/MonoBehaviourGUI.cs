// Stand-in for the Prime31 plugins: the base of their demo GUI components.
using UnityEngine;

namespace Prime31
{
	public class MonoBehaviourGUI : MonoBehaviour
	{
	}
}
