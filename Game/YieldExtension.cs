/*
 * Shared yield instructions for coroutines that step with the physics loop. Building behaviours
 * wait frame by frame on the fixed update, so one WaitForFixedUpdate instance is kept and handed
 * out instead of allocating a new one on every step.
 */
using UnityEngine;

public static class YieldExtension
{
	public static readonly WaitForFixedUpdate WaitForFixedUpdateOnce = new WaitForFixedUpdate();
}
