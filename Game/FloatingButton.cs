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
		if (this.startPosition != Vector3.zero)
		{
			Vector3 vector = (!this.inPackedSprite) ? this.cachedTransform.localPosition : this.cachedPackedSprite.offset;
			this.time += this.speed;
			this.time = ((!(this.time > this.amplitude * 2f)) ? ((!(this.time < 0f)) ? this.time : 0f) : (this.amplitude * 2f));
			if (this.time <= this.amplitude)
			{
				float num = Mathf.Pow(this.time / this.amplitude, 0.4f);
				vector = new Vector3(vector.x, this.startPosition.y + num * this.time, vector.z);
			}
			else
			{
				float num2 = Mathf.Pow((this.amplitude * 2f - this.time) / this.amplitude, 0.4f);
				vector = new Vector3(vector.x, this.startPosition.y + num2 * (this.amplitude * 2f - this.time), vector.z);
			}
			if (this.inPackedSprite)
			{
				this.cachedPackedSprite.SetOffset(vector);
			}
			else
			{
				this.cachedTransform.localPosition = vector;
			}
			if (this.time >= this.amplitude * 2f)
			{
				this.time = 0f;
			}
		}
	}
}
