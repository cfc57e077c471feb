/*
 * Spawns a burst of pooled particles at this object's local position, each aimed at a random point
 * around a world position, then after a fixed number of physics steps returns itself to the object
 * pool or is destroyed. The particle count always comes from the device feature limit rather than
 * the inspector, both in Awake and in Restart, which copies the other settings from a template
 * generator.
 */
using UnityEngine;
using System;
using System.Collections;

public class ExplosionGenerator : MonoBehaviour
{
    public GameObject particleExplosionPrefab;
    public int nbParticles = 20;
    public int range = 400;
    public int maxHeight = 600;
    public int startHeight;
    public float shrinkRatio = 0.5f;

    Transform cachedTransform;
    Vector3 targetVector = new Vector3();

    public void Awake()
    {
        cachedTransform = transform;
        nbParticles = Device.FeatureMaxCount(Device.GameFeature.ExplosionParticles);
    }

    public void Restart(ExplosionGenerator originalPrefab)
    {
        particleExplosionPrefab = originalPrefab.particleExplosionPrefab;
        nbParticles = Device.FeatureMaxCount(Device.GameFeature.ExplosionParticles);
        range = originalPrefab.range;
        maxHeight = originalPrefab.maxHeight;
        startHeight = originalPrefab.startHeight;
		shrinkRatio = originalPrefab.shrinkRatio;
	}

    public void Explode(Vector3 startWorld)
    {
        for (int i = 0; i < nbParticles; i++)
        {
            GameObject particle = GameManager.Instance.resourceManager.GetObjectFromPool(particleExplosionPrefab.name, particleExplosionPrefab, cachedTransform.parent, false);
            particle.transform.localPosition = cachedTransform.localPosition;
            ExplosionParticleBehaviour epb = particle.GetComponent<ExplosionParticleBehaviour>();

            // targetVector is reused on every pass; Init receives a copy because Vector3 is a
            // struct.
            targetVector.Set(startWorld.x, startWorld.y, startWorld.z);
            // range / 2 is integer division: range 400 gives offsets in [-200, 200), an odd 401
            // gives [-200, 201).
            targetVector.x += UnityEngine.Random.value * range - range / 2;
            targetVector.y += UnityEngine.Random.value * range - range / 2;
            targetVector.z += startHeight;
			
            epb.Init(startWorld, targetVector, startHeight, maxHeight, shrinkRatio);
		}
		
		this.StartSecureCoroutine(Destroy(SOLNOZO.Model.WorldStats.FRAME_NUMBER_FOR_1000MS * 5), null);
    }
	
	public void ExplodeInDirection(float angle)
	{
        for (int i = 0; i < nbParticles; i++)
        {
            GameObject particle = GameManager.Instance.resourceManager.GetObjectFromPool(particleExplosionPrefab.name, particleExplosionPrefab, cachedTransform.parent);
            particle.name = "Particle" + i;
            particle.transform.localPosition = cachedTransform.localPosition;
		}
		
		this.StartSecureCoroutine(Destroy(SOLNOZO.Model.WorldStats.FRAME_NUMBER_FOR_1000MS * 5), null);
	}

	/// <summary>
	/// Shares its name with Object.Destroy but takes a frame count; the Destroy(gameObject) inside
	/// still resolves to the engine call because its argument is not an int.
	/// </summary>
	public IEnumerator Destroy(int frames)
	{
		for (int i = 0; i < frames; i++)
			yield return new WaitForFixedUpdate();

        if (GetComponent<Poolable>() != null && GetComponent<Poolable>().IsPoolable())
        {
            GameManager.Instance.resourceManager.AddToObjectPool(name, gameObject);
        }
        else
        {
			Destroy(gameObject);
		}

		yield break;
	}
}
