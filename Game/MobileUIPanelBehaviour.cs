/*
 * Unity component whose Awake hook is empty, adding no behaviour.
 */
using UnityEngine;

public class MobileUIPanelBehaviour : MonoBehaviour
{
  // Life Cycle
  private void Awake()
  {
  }
}
