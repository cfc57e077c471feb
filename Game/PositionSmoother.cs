using UnityEngine;

public class PositionSmoother
{
	public Vector3 m_prevPosition = Vector3.zero;

	public Vector3 m_nextPosition = Vector3.zero;

	public float m_positionBlendStartTime = Time.time;

	public float m_timeStep = Time.fixedDeltaTime;

	public Vector3 GetSmoothedPosition()
	{
		float num = Time.time - m_positionBlendStartTime;
		if (num > m_timeStep)
		{
			return m_nextPosition;
		}
		if (num < 0f)
		{
			return m_prevPosition;
		}
		return Vector3.Lerp(m_prevPosition, m_nextPosition, num / m_timeStep);
	}

	public Vector3 GetSmoothedPositionForBullet()
	{
		float num = Time.time - m_positionBlendStartTime;
		if (num * 2.5f > m_timeStep)
		{
			return m_nextPosition;
		}
		if (num < 0f)
		{
			return m_prevPosition;
		}
		return Vector3.Lerp(m_prevPosition, m_nextPosition, num * 2.5f / m_timeStep);
	}

	public void SetData(Vector3 prevPos, Vector3 nextPos)
	{
		m_prevPosition = prevPos;
		m_nextPosition = nextPos;
		m_positionBlendStartTime = Time.time;
		m_timeStep = Time.fixedDeltaTime + Time.smoothDeltaTime;
	}
}
