/*
 * Flies one debris sprite from a start point to a target point in world space. After the first arc
 * it bounces up to three times with shorter hops while fading out, and then it is pooled or
 * destroyed. Init sets the first arc, picks a random sprite frame and optionally takes a shadow
 * from the pool. Every frame, Update calls InternalUpdate to advance time and handle bounces, then
 * places the sprite and the shadow. A zero targetWorld marks the particle as finished.
 */
using UnityEngine;

public class ExplosionParticleBehaviour : Poolable
{
	private const float life_FixedToSeconds = 0.02f;

	/// <summary>
	/// InternalUpdate multiplies this by Time.deltaTime, so a frame of 0.04 s counts as one step.
	/// </summary>
	private const float fixedToSeconds = 25f;

	private Vector3 startWorld = Vector3.zero;

	private Vector3 targetWorld = Vector3.zero;

	private Vector3 shadowStartWorld = Vector3.zero;

	private Vector3 shadowTargetWorld = Vector3.zero;

	private PackedSprite packedSprite;

	private float fade = 1f;

	private GameObject shadow;

	private float t;

	private float speed;

	private float height;

	private float startingHeight;

	public bool addShadow;

	private Color shadowColorDecrement = new Color(0f, 0f, 0f, 0.01f);

	private Vector3 cachedPosition = Vector3.zero;

	private Color cachedColor;

	private Transform cachedTransform;

	private int bounce;

	public void Awake()
	{
		cachedTransform = base.transform;
		cachedColor = new Color(1f, 1f, 1f, 1f);
	}

	public void Restart(ExplosionParticleBehaviour originalPrefab)
	{
		startWorld = originalPrefab.startWorld;
		targetWorld = originalPrefab.targetWorld;
		shadowStartWorld = originalPrefab.shadowStartWorld;
		shadowTargetWorld = originalPrefab.shadowTargetWorld;
		t = 0f;
		bounce = 0;
		speed = originalPrefab.speed;
		height = originalPrefab.height;
		startingHeight = originalPrefab.startingHeight;
		fade = originalPrefab.fade;
		addShadow = originalPrefab.addShadow;
		cachedColor = new Color(1f, 1f, 1f, 1f);
		if ((bool)packedSprite)
		{
			((SpriteRoot)packedSprite).Color = ((SpriteRoot)originalPrefab.GetComponent<PackedSprite>()).Color;
		}
	}

	public void Init(Vector3 startWorld, Vector3 targetWorld, int startHeight, int maxHeight, float shrinkRatio)
	{
		this.startWorld = startWorld;
		shadowStartWorld = startWorld;
		// The shadow starts startHeight units further down in z than the raised start point, that
		// is, on the ground below it.
		shadowStartWorld.z += startHeight;
		cachedTransform.localPosition = SOLNOZO.Model.WorldStats.WorldToScreen(startWorld);
		this.targetWorld = targetWorld;
		shadowTargetWorld = targetWorld;
		// The apex height is a random value between 0.5 and 1.5 times maxHeight. The duration
		// speed is that height / 200. Example: with flyHeight 100, speed is 0.5, and at t += 0.06
		// per step the arc takes 9 steps.
		float flyHeight = (0.5f + UnityEngine.Random.value) * maxHeight;
		speed = flyHeight / 200f;
		startingHeight = Mathf.Min(startWorld.z, targetWorld.z);
		height = startingHeight - flyHeight;
		packedSprite = GetComponent<PackedSprite>();
		int frame = (int)(UnityEngine.Random.value * packedSprite.animations[0].GetFrameCount());
		((AutoSpriteBase)packedSprite).SetFrame(0, frame);
		if (addShadow)
		{
			string name = base.gameObject.name;
			GameObject sourcePrefab = base.gameObject;
			// The shadow comes from a pool keyed "Shadow" + name, using this object as the source
			// prefab. It loses its particle generator and this behaviour, gets the same frame and
			// a black tint, and is marked poolable.
			shadow = GameManager.Instance.resourceManager.GetObjectFromPool("Shadow" + name, sourcePrefab, cachedTransform.parent, false);
			shadow.transform.localPosition = Vector3.zero;
			shadow.transform.localRotation = cachedTransform.localRotation;
			shadow.GetComponent<Poolable>().SetPoolable(IsPoolable());
			if (shadow != null)
			{
				shadow.transform.localPosition = SOLNOZO.Model.WorldStats.WorldToScreen(shadowStartWorld);
				((SpriteRoot)shadow.GetComponent<PackedSprite>()).Color = new Color(0f, 0f, 0f, 0.3f);
				((AutoSpriteBase)shadow.GetComponent<PackedSprite>()).SetFrame(0, frame);
				UnityEngine.Object.Destroy(shadow.GetComponent<ParticleGenerator>());
				UnityEngine.Object.Destroy(shadow.GetComponent<ExplosionParticleBehaviour>());
				shadow.AddComponent<Poolable>().SetPoolable(true);
			}
		}
	}

	private void Update()
	{
		InternalUpdate();
		if (!(targetWorld != Vector3.zero))
		{
			return;
		}
		// From the first bounce on, the sprite's alpha follows fade. The shadow loses 0.01 alpha
		// on every rendered frame.
		if (bounce >= 1 && fade > 0.05f)
		{
			cachedColor.a = fade;
			((SpriteRoot)packedSprite).Color = cachedColor;
			if (shadow != null)
			{
				PackedSprite shadowSprite = shadow.GetComponent<PackedSprite>();
				((SpriteRoot)shadowSprite).Color -= shadowColorDecrement;
			}
		}
		Vector3 shadowWorldPosition = SOLNOZO.Model.WorldStats.WorldFlyTowards(shadowStartWorld, shadowTargetWorld, Mathf.Min(shadowStartWorld.z, shadowTargetWorld.z) - 1f, speed, t);
		Vector3 worldPosition = SOLNOZO.Model.WorldStats.WorldFlyTowards(startWorld, targetWorld, height, speed, t);
		Vector3 screenPosition = SOLNOZO.Model.WorldStats.WorldToScreen(worldPosition);
		Vector3 depthPosition = SOLNOZO.Model.WorldStats.UpdateZPosition(shadowWorldPosition);
		// Screen x and y come from the airborne arc. Depth comes from the ground shadow position,
		// so draw order follows ground placement and not height.
		cachedPosition.Set(screenPosition.x, screenPosition.y, depthPosition.z);
		cachedTransform.localPosition = cachedPosition;
		if (shadow != null)
		{
			shadow.transform.localPosition = SOLNOZO.Model.WorldStats.WorldToScreen(shadowWorldPosition);
		}
	}

	private void InternalUpdate()
	{
		if (!(targetWorld != Vector3.zero))
		{
			return;
		}
		float fixedSteps = fixedToSeconds * Time.deltaTime;
		t += 0.06f * fixedSteps;
		// Fade drops by 0.02 per step and stops once it would fall below 0.05 × steps.
		if (bounce >= 1 && fade > 0.05f * fixedSteps)
		{
			fade -= 0.02f * fixedSteps;
		}
		if (t >= speed)
		{
			if (bounce < 3)
			{
				bounce++;
				// Each bounce continues in the same direction over a quarter of the previous hop.
				// Example: a hop of (80, 40, 0) is followed by (20, 10, 0).
				Vector3 bounceOffset = (targetWorld - startWorld) / 4f;
				startWorld = targetWorld;
				shadowStartWorld = targetWorld;
				targetWorld = startWorld + bounceOffset;
				shadowTargetWorld = targetWorld;
				startingHeight = Mathf.Min(startWorld.z, targetWorld.z);
				height = startingHeight - 10f;
				t = 0.1f;
				// The bounces run with an apex 10 units up, restart at t = 0.1, and last 1, 1/2
				// and 1/3. After the third one ends, the particle is removed.
				speed = 1f / bounce;
			}
			else
			{
				Destroy();
			}
		}
	}

	private void Destroy()
	{
		// Zeroing targetWorld stops both update methods before the object is pooled or destroyed.
		targetWorld = Vector3.zero;
		if (IsPoolable())
		{
			GameManager.Instance.resourceManager.AddToObjectPool(base.name, base.gameObject, base.transform.parent);
			if (shadow != null)
			{
				GameManager.Instance.resourceManager.AddToObjectPool(shadow.name, shadow, base.transform.parent);
				shadow = null;
			}
		}
		else
		{
			Object.Destroy(base.gameObject);
			if (shadow != null)
			{
				Object.Destroy(shadow.gameObject);
			}
			shadow = null;
		}
	}
}
