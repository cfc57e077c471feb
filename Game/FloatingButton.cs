/*
 * Bobs an object up and down along y around a start position captured in Start. It moves either
 * the transform's local position or the PackedSprite offset. Synch copies another button's phase
 * and settings so that two buttons move in step.
 */
using UnityEngine;

public class FloatingButton : MonoBehaviour
{
	public bool inPackedSprite;

	public float amplitude = 30f;

	public float speed = 0.7f;

	private float time;

	private Transform cachedTransform;

	private PackedSprite cachedPackedSprite;

	private Vector3 startPosition = Vector3.zero;

	public void Awake()
	{
		this.cachedTransform = base.transform;
		this.cachedPackedSprite = (base.GetComponent(typeof(PackedSprite)) as PackedSprite);
	}

	public void Start()
	{
		if (this.inPackedSprite)
		{
			this.UpdateStartPosition(((PackedSprite)base.GetComponent(typeof(PackedSprite))).offset);
		}
		else
		{
			this.UpdateStartPosition(this.cachedTransform.localPosition);
		}
	}

	public void UpdateStartPosition(Vector3 position)
	{
		this.startPosition = position;
	}

	public void Synch(FloatingButton source)
	{
		this.time = source.time;
		this.speed = source.speed;
		this.inPackedSprite = source.inPackedSprite;
		this.amplitude = source.amplitude;
		this.startPosition = source.startPosition;
	}

	private void Update()
	{
		// A start position of exactly zero turns the motion off, so an object resting at the
		// origin never bobs.
		if (this.startPosition != Vector3.zero)
		{
			Vector3 position = (!this.inPackedSprite) ? this.cachedTransform.localPosition : this.cachedPackedSprite.offset;
			// time advances by speed each frame, not each second, and is clamped to 0 through 2 ×
			// amplitude.
			this.time += this.speed;
			this.time = ((!(this.time > this.amplitude * 2f)) ? ((!(this.time < 0f)) ? this.time : 0f) : (this.amplitude * 2f));
			if (this.time <= this.amplitude)
			{
				// On the rising half the offset is (t/A)^0.4 × t. With amplitude 30 and time 15
				// that is about 0.76 × 15 ≈ 11.4, and it peaks at 30 when time reaches amplitude.
				float easeFactor = Mathf.Pow(this.time / this.amplitude, 0.4f);
				position = new Vector3(position.x, this.startPosition.y + easeFactor * this.time, position.z);
			}
			else
			{
				float easeFactor = Mathf.Pow((this.amplitude * 2f - this.time) / this.amplitude, 0.4f);
				position = new Vector3(position.x, this.startPosition.y + easeFactor * (this.amplitude * 2f - this.time), position.z);
			}
			if (this.inPackedSprite)
			{
				this.cachedPackedSprite.SetOffset(position);
			}
			else
			{
				this.cachedTransform.localPosition = position;
			}
			// After a full cycle time restarts at 0, back at the start height.
			if (this.time >= this.amplitude * 2f)
			{
				this.time = 0f;
			}
		}
	}
}
