/*
 * Blends between the two positions recorded at the last fixed step, so per-frame drawing moves
 * smoothly. SetData stores the endpoints and the time they were set. The getters then interpolate
 * by the time elapsed since then over the stored step. The field initializers read Unity's Time at
 * construction.
 */
using UnityEngine;

public class PositionSmoother
{
	public Vector3 m_prevPosition = Vector3.zero;

	public Vector3 m_nextPosition = Vector3.zero;

	public float m_positionBlendStartTime = Time.time;

	public float m_timeStep = Time.fixedDeltaTime;

	public Vector3 GetSmoothedPosition()
	{
		float elapsedTime = Time.time - m_positionBlendStartTime;
		if (elapsedTime > m_timeStep)
		{
			return m_nextPosition;
		}
		// Time before the blend start falls back to the previous position.
		if (elapsedTime < 0f)
		{
			return m_prevPosition;
		}
		return Vector3.Lerp(m_prevPosition, m_nextPosition, elapsedTime / m_timeStep);
	}

	/// <summary>
	/// The bullet variant runs 2.5 times faster. It reaches the next position after timeStep / 2.5;
	/// with a step of 0.04, an elapsed 0.008 gives a blend of 0.5.
	/// </summary>
	public Vector3 GetSmoothedPositionForBullet()
	{
		float elapsedTime = Time.time - m_positionBlendStartTime;
		if (elapsedTime * 2.5f > m_timeStep)
		{
			return m_nextPosition;
		}
		if (elapsedTime < 0f)
		{
			return m_prevPosition;
		}
		return Vector3.Lerp(m_prevPosition, m_nextPosition, elapsedTime * 2.5f / m_timeStep);
	}

	public void SetData(Vector3 prevPos, Vector3 nextPos)
	{
		m_prevPosition = prevPos;
		m_nextPosition = nextPos;
		m_positionBlendStartTime = Time.time;
		// The blend window is one fixed step plus the smoothed frame time.
		m_timeStep = Time.fixedDeltaTime + Time.smoothDeltaTime;
	}
}
