using UnityEngine;

public class ExplosionParticleBehaviour : Poolable
{
	private const float life_FixedToSeconds = 0.02f;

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
		shadowStartWorld.z += startHeight;
		cachedTransform.localPosition = SOLNOZO.Model.WorldStats.WorldToScreen(startWorld);
		this.targetWorld = targetWorld;
		shadowTargetWorld = targetWorld;
		float num = (0.5f + UnityEngine.Random.value) * (float)maxHeight;
		speed = num / 200f;
		startingHeight = Mathf.Min(startWorld.z, targetWorld.z);
		height = startingHeight - num;
		packedSprite = GetComponent<PackedSprite>();
		int num2 = (int)(UnityEngine.Random.value * (float)packedSprite.animations[0].GetFrameCount());
		((AutoSpriteBase)packedSprite).SetFrame(0, num2);
		if (addShadow)
		{
			string name = base.gameObject.name;
			GameObject sourcePrefab = base.gameObject;
			shadow = GameManager.Instance.resourceManager.GetObjectFromPool("Shadow" + name, sourcePrefab, cachedTransform.parent, false);
			shadow.transform.localPosition = Vector3.zero;
			shadow.transform.localRotation = cachedTransform.localRotation;
			shadow.GetComponent<Poolable>().SetPoolable(IsPoolable());
			if (shadow != null)
			{
				shadow.transform.localPosition = SOLNOZO.Model.WorldStats.WorldToScreen(shadowStartWorld);
				((SpriteRoot)shadow.GetComponent<PackedSprite>()).Color = new Color(0f, 0f, 0f, 0.3f);
				((AutoSpriteBase)shadow.GetComponent<PackedSprite>()).SetFrame(0, num2);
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
		if (bounce >= 1 && fade > 0.05f)
		{
			cachedColor.a = fade;
			((SpriteRoot)packedSprite).Color = cachedColor;
			if (shadow != null)
			{
				PackedSprite component = shadow.GetComponent<PackedSprite>();
				((SpriteRoot)component).Color -= shadowColorDecrement;
			}
		}
		Vector3 v = SOLNOZO.Model.WorldStats.WorldFlyTowards(shadowStartWorld, shadowTargetWorld, Mathf.Min(shadowStartWorld.z, shadowTargetWorld.z) - 1f, speed, t);
		Vector3 v2 = SOLNOZO.Model.WorldStats.WorldFlyTowards(startWorld, targetWorld, height, speed, t);
		Vector3 v3 = SOLNOZO.Model.WorldStats.WorldToScreen(v2);
		Vector3 v4 = SOLNOZO.Model.WorldStats.UpdateZPosition(v);
		cachedPosition.Set(v3.x, v3.y, v4.z);
		cachedTransform.localPosition = cachedPosition;
		if (shadow != null)
		{
			shadow.transform.localPosition = SOLNOZO.Model.WorldStats.WorldToScreen(v);
		}
	}

	private void InternalUpdate()
	{
		if (!(targetWorld != Vector3.zero))
		{
			return;
		}
		float num = 25f * Time.deltaTime;
		t += 0.06f * num;
		if (bounce >= 1 && fade > 0.05f * num)
		{
			fade -= 0.02f * num;
		}
		if (t >= speed)
		{
			if (bounce < 3)
			{
				bounce++;
				Vector3 vector = (targetWorld - startWorld) / 4f;
				startWorld = targetWorld;
				shadowStartWorld = targetWorld;
				targetWorld = startWorld + vector;
				shadowTargetWorld = targetWorld;
				startingHeight = Mathf.Min(startWorld.z, targetWorld.z);
				height = startingHeight - 10f;
				t = 0.1f;
				speed = 1f / (float)bounce;
			}
			else
			{
				Destroy();
			}
		}
	}

	private void Destroy()
	{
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
