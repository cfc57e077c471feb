/*
 * Shows one orb for each active boost, spaced evenly around a circle from a random starting angle.
 * Init clears all flags and hides every orb. RefreshActiveBoosts takes one flag per orb and
 * redraws only when a flag has changed. Once no boost is active, it returns the object to the
 * pool.
 */
using UnityEngine;

public class BoostOrbBehaviour : MonoBehaviour
{
	[SerializeField]
	private Transform[] m_orbs;
	private bool[] m_isBoostActive;
	private bool m_boostChanged;
	private int m_activeCount;
	private float m_angle;

    public void Init()
    {
		m_isBoostActive = new bool[m_orbs.Length];
		for(int i=0; i<m_isBoostActive.Length; ++i)
		{
			m_isBoostActive[i] = false;
		}
		m_activeCount = 0;
		m_angle = 0.0f;
		RefreshGraphics(true);
	}

	public void RefreshActiveBoosts(bool[] isBoostActive)
	{
		// The local transform is reset on every call, before the length check.
		transform.localPosition = Vector3.zero;
		transform.localEulerAngles = Vector3.zero;
		transform.localScale = Vector3.one;
		if(m_orbs.Length != isBoostActive.Length)
		{
			Debug.LogError("Incorrect parameters length");
			return;
		}
		int activeCount = 0;
		for(int i=0; i<isBoostActive.Length; ++i)
		{
			if(isBoostActive[i])
			{
				++activeCount;
			}
			if(m_isBoostActive[i] != isBoostActive[i])
			{
				m_boostChanged = true;
			}
		}
		if(m_boostChanged)
		{
			m_activeCount = activeCount;
			m_isBoostActive = isBoostActive;
			RefreshGraphics(false);
		}
	}

	private void RefreshGraphics(bool initializing)
	{
		// Pooling is skipped during Init, so an Init with no boosts only hides the orbs.
		if(!initializing &&m_activeCount == 0)
		{
			GetBackToThePool();
			return;
		}
		// With three active orbs the step is 120°, so a random start of 50° gives angles 50, 170
		// and 290.
		m_angle = 360.0f / m_activeCount;
		float currentAngle = Random.value * 360.0f;
		for(int i=0; i<m_orbs.Length; ++i)
		{
			if(m_isBoostActive[i])
			{
				m_orbs[i].gameObject.SetActive(true);
				m_orbs[i].localEulerAngles = new Vector3(0.0f, 0.0f, currentAngle);
				currentAngle += m_angle;
			}
			else
			{
				m_orbs[i].gameObject.SetActive(false);
			}
		}
		m_boostChanged = false;
	}

	public void GetBackToThePool()
	{
		GameManager.Instance.resourceManager.AddToObjectPool(gameObject.name, gameObject);
	}
}
