/*
 * Moves, scales, rotates and fades a smoke sprite over a lifetime of maxLife × 0.02 seconds.
 * InternalUpdate advances life and collects wind and fly movement into cachedPosition, and Update
 * applies it and sets scale and alpha from the share of life used. Once life runs out the object
 * returns to the resource manager's pool when poolable, otherwise it is destroyed. Restart reloads
 * the settings from a prefab so a pooled instance can run again.
 */
using System;
using UnityEngine;

public class SmokeParticle : Poolable
{
	/// <summary>
	/// Converts seconds into fixed steps, so a 0.04 s frame counts as one step for speeds and
	/// accelerations.
	/// </summary>
	private const float fixedToSeconds = 25f;

	public float scaleInitialSize = 0.2f;

	public float scaleMaxSize = 1f;

	public float scaleSpeed = 0.01f;

	public float flyInitialSpeed = 1.5f;

	public float flyAcceleration = 0.01f;

	public float windInitialSpeed = 0.6f;

	public float windAcceleration = 0.03f;

	public float rotationSpeed = 6f;

	public float rotationInitialRandom = 180f;

	public float fadeInitialValue = 0.8f;

	public float maxLife = 100f;

	public float fadeSpeed = 0.01f;

	public Color color = new Color(1f, 1f, 1f, 1f);

	public bool linearFading;

	public bool dontDestroy;

	public bool useColor;

	public bool flipH;

	public bool flipV;

	protected Transform cachedTransform;

	/// <summary>
	/// Converts maxLife to seconds, so maxLife 100 lasts 2 s.
	/// </summary>
	protected const float life_FixedToSeconds = 0.02f;

	protected PackedSprite sprite;

	protected Vector3 windVector = Vector3.zero;

	protected Vector3 scaleVector = Vector3.zero;

	protected Vector3 cachedPosition = Vector3.zero;

	protected float life;

	protected Color cachedColor = Color.white;

	protected void Awake()
	{
		this.cachedTransform = base.transform;
		this.sprite = (base.GetComponent(typeof(PackedSprite)) as PackedSprite);
	}

	protected void Start()
	{
		if (this.rotationInitialRandom > 0f || this.rotationInitialRandom < 0f)
		{
			this.cachedTransform.Rotate(new Vector3(0f, 0f, UnityEngine.Random.value * this.rotationInitialRandom));
		}
		// Uses the color field when useColor is set or there is no sprite, and otherwise the
		// sprite's current colour.
		this.cachedColor = ((!this.useColor && this.sprite != null) ? new Color(this.sprite.Color.r, this.sprite.Color.g, this.sprite.Color.b, this.sprite.Color.a) : new Color(this.color.r, this.color.g, this.color.b, this.color.a));
		this.cachedPosition.Set(0f, 0f, 0f);
		// Speeds and accelerations are doubled here, and Restart doubles them again after copying
		// them from the prefab.
		this.windInitialSpeed *= 2f;
		this.flyInitialSpeed *= 2f;
		this.flyAcceleration *= 2f;
		this.windAcceleration *= 2f;
		// Runs Update at once so the first frame already has its scale and colour. This also adds
		// one frame's time to life.
		this.Update();
	}

	public void SetColor(Color newColor)
	{
		this.cachedColor = new Color(newColor.r, newColor.g, newColor.b, newColor.a);
		// Reapplies the colour at once, which, as in Start, also counts one more frame of life.
		this.Update();
	}

	public virtual void Restart(SmokeParticle originalPrefab)
	{
		this.cachedPosition.Set(0f, 0f, 0f);
		this.life = 0f;
		this.scaleInitialSize = originalPrefab.scaleInitialSize;
		this.scaleMaxSize = originalPrefab.scaleMaxSize;
		this.scaleSpeed = originalPrefab.scaleSpeed;
		this.flyInitialSpeed = originalPrefab.flyInitialSpeed;
		this.flyAcceleration = originalPrefab.flyAcceleration;
		this.windInitialSpeed = originalPrefab.windInitialSpeed;
		this.windAcceleration = originalPrefab.windAcceleration;
		this.rotationSpeed = originalPrefab.rotationSpeed;
		this.rotationInitialRandom = originalPrefab.rotationInitialRandom;
		this.fadeInitialValue = originalPrefab.fadeInitialValue;
		this.maxLife = originalPrefab.maxLife;
		this.linearFading = originalPrefab.linearFading;
		this.fadeSpeed = originalPrefab.fadeSpeed;
		this.dontDestroy = originalPrefab.dontDestroy;
		this.windVector = Vector3.zero;
		this.scaleVector = Vector3.zero;
		this.windInitialSpeed *= 2f;
		this.flyInitialSpeed *= 2f;
		this.flyAcceleration *= 2f;
		this.windAcceleration *= 2f;
		this.flipH = originalPrefab.flipH;
		this.flipV = originalPrefab.flipV;
		if (this.rotationInitialRandom > 0f || this.rotationInitialRandom < 0f)
		{
			this.cachedTransform.Rotate(new Vector3(0f, 0f, UnityEngine.Random.value * this.rotationInitialRandom));
		}
	}

	protected void Update()
	{
		this.InternalUpdate();
		float maxLifeSeconds = life_FixedToSeconds * this.maxLife;
		this.cachedTransform.localPosition += this.cachedPosition;
		this.cachedPosition.Set(0f, 0f, 0f);
		if (this.scaleSpeed != 0f)
		{
			// Scale grows linearly from scaleInitialSize to scaleMaxSize over the life, and
			// scaleSpeed only switches this on. flipV negates x and flipH negates y.
			float lifeFraction = this.life / maxLifeSeconds;
			float scale = this.scaleInitialSize + (this.scaleMaxSize - this.scaleInitialSize) * lifeFraction;
			this.scaleVector.Set((!this.flipV) ? scale : (-scale), (!this.flipH) ? scale : (-scale), 1f);
			this.cachedTransform.localScale = this.scaleVector;
		}
		if (this.sprite != null)
		{
			// Full fadeInitialValue is kept for the first half of life, then alpha falls linearly
			// to 0. For example, 1.5 s of 2 s gives a factor of 0.5, so alpha is 0.4 with the
			// default 0.8.
			float fadeFactor = 1f - Mathf.Max(0f, (this.life / maxLifeSeconds - 0.5f) / 0.5f);
			// Linear fading subtracts fadeSpeed for each second of life and never goes below 0.
			float alpha = (!this.linearFading) ? (this.fadeInitialValue * fadeFactor) : Mathf.Max(0f, this.fadeInitialValue - this.fadeSpeed * this.life);
			this.cachedColor.a = alpha;
			this.sprite.Color = this.cachedColor;
		}
	}

	protected void InternalUpdate()
	{
		float maxLifeSeconds = life_FixedToSeconds * this.maxLife;
		if (this.life <= maxLifeSeconds)
		{
			float deltaTime = Time.deltaTime;
			this.life += deltaTime;
			float fixedSteps = fixedToSeconds * deltaTime;
			this.windVector.Set(this.windInitialSpeed, this.flyInitialSpeed, 0f);
			this.cachedPosition += this.windVector * fixedSteps;
			this.flyInitialSpeed += this.flyAcceleration * fixedSteps;
			this.windInitialSpeed += this.windAcceleration * fixedSteps;
		}
		else if (this.IsPoolable() && GameManager.Instance.resourceManager != null)
		{
			GameManager.Instance.resourceManager.AddToObjectPool(base.name, base.gameObject, base.transform.parent);
		}
		else
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}
}
