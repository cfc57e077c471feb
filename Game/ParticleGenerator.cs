/*
 * Spawns smoke particles taken from the resource manager's pool, either a whole cloud per tick or
 * one particle at a random chance, and copies its settings onto each SmokeParticle. Update counts
 * frames down, decides whether to spawn, and caps the number of ticks with maxOccurence. A Device
 * feature flag read in Awake can switch all spawning off. Restart copies settings and counters
 * from another generator so a reused instance carries on from that state. Stop ends further
 * generation.
 */
using UnityEngine;
/// <summary>
/// A particle generator.
/// Sometimes generates a cloud and sometimes generates one particle.
/// </summary>
public class ParticleGenerator : MonoBehaviour
{
	/// <summary>
	/// The frames between generation, set to 1 for instantaneous.
	/// </summary>
	public int framesBetweenGeneration = 10;
	
	/// <summary>
	/// The start position.
	/// </summary>
	public Vector3 startPosition = new Vector3(0.0f,0.0f,0.0f);
		/// <summary>
	/// The offset that gets added to the start position and changes every frame
	/// </summary>
	public Vector3 randomOffset = new Vector3(0.0f,0.0f,0.0f);
	/// <summary>
	/// The generator's particle prefab.
	/// </summary>
	public GameObject particlePrefab;
	
	/// <summary>
	/// The particle's scale initial size.
	/// </summary>
	public float particleInitialScale = 0.5f;
	/// <summary>
	/// The particle's max scaling size.
	/// </summary>
	public float scaleMaxSize = 0.5f;
	/// <summary>
	/// The particle's scale change speed.
	/// </summary>
	public float particleScaleSpeed = 0.05f;
	
	/// <summary>
	/// The particle's wind initial speed.
	/// </summary>
	public float particleWindInitialSpeed = 2f;
	/// <summary>
	/// The particle's wind acceleration.
	/// </summary>
	public float particleWindAcceleration = 0.01f;
	
	/// <summary>
	/// The particle wind "random" acceleration... Should never be negative
	/// </summary>
	public float particleWindRandomAcceleration = 0f;
	/// <summary>
	/// The particle's fly initial speed.
	/// </summary>
	public float particleFlyInitialSpeed = 5f;
	/// <summary>
	/// The particle's fly acceleration.
	/// </summary>
	public float particleFlyAcceleration = 0.03f;
	/// <summary>
	/// The particle's fly "random" acceleration... Should never be negative
	/// </summary>
	public float particleFlyRandomAcceleration = 0f;
	/// <summary>
	/// The particle's rotation speed.
	/// </summary>
	public float particleRotationSpeed = 0.5f;
	
	/// <summary>
	/// The particle's transparency initial value.
	/// </summary>
	public float particleFadeInitialValue = 0.8f;
	/// <summary>
	/// The particle's transparency loss speed.
	/// </summary>
	public float particleFadeSpeed = 0.01f;
	
	/// <summary>
	/// The particle's max life.
	/// </summary>
	public float particleMaxLife = 100f;
	
	/// <summary>
	/// The particle's color. This is not available by default, must go and set useColor to true in each particle.
	/// </summary>
	public Color particleColor = new Color(1f, 1f, 1f, 1f);
	
	/// <summary>
	/// Set to true if cloud, false if single big particle.
	/// </summary>
	public bool isExplosion = true;
	
	/// <summary>
	/// The max number of particle that will be generated. -1 is infinite.
	/// </summary>
	public int maxOccurence = -1;
	/// <summary>
	/// Counts generation ticks for the maxOccurence check in Update; Restart copies it and Stop
	/// forces it to 1.
	/// </summary>
	private int countOccurence = 0;
	
	/// <summary>
	/// The spread of the generated cloud within a 500x500 square to (0,0)
	/// </summary>
	public int spread = 70;
	
	/// <summary>
	/// A bool indicating if the prefab should be generated in the current transform or in its parent
	/// </summary>
	public bool generateInParentObject = true;
	
	/// <summary>
	/// The cloud density.
	/// </summary>
	public float cloudDensity = 50;
	
	/// <summary>
	/// The random generation. Set to 1 for systematic generation
	/// </summary>
	public float randomGeneration = 0.2f;
	
	/// <summary>
	/// A bool indicating if the particle uses the color field (Inefficient because uses shaders)
	/// </summary>
	public bool useColor;
	
	/// <summary>
	/// The frame count before next particle.
	/// </summary>
	private int frameCountBeforeNextParticle;
	
	/// <summary>
	/// Set once in Awake; spawned particles are parented to it or its parent and positioned from
	/// its local position.
	/// </summary>
	private Transform cachedTransform;
	
	/// <summary>
	/// Read only in Awake, so a generator keeps the value it saw then; when false, Update and both
	/// spawn methods return at once.
	/// </summary>
	private bool particleGeneratorsFeatureEnabled = true;
	
	/// <summary>
	/// Awake this instance.
	/// </summary>
	void Awake()
	{
		cachedTransform = transform;
		particleGeneratorsFeatureEnabled = Device.IsFeatureEnabled(Device.GameFeature.ParticleGenerators);
	}
	
	// Use this for initialization
	void Start ()
	{
		
	}
	
	/// <summary>
	/// Re-enables the component and copies every setting from the given generator; cachedTransform
	/// and the feature flag are not copied and keep their Awake values.
	/// </summary>
	public void Restart(ParticleGenerator originalPrefab)
	{
		this.enabled = true;
		// The counters are copied too, so a generator whose source has already ticked continues
		// from that count rather than from zero.
		countOccurence = originalPrefab.countOccurence;
		particlePrefab = originalPrefab.particlePrefab ;
		framesBetweenGeneration = originalPrefab.framesBetweenGeneration ;
		startPosition = originalPrefab.startPosition ;
		randomOffset = originalPrefab.randomOffset ;
		particleInitialScale = originalPrefab.particleInitialScale ;
		scaleMaxSize = originalPrefab.scaleMaxSize ;
		particleScaleSpeed = originalPrefab.particleScaleSpeed ;
		particleWindInitialSpeed = originalPrefab.particleWindInitialSpeed;
		particleWindAcceleration = originalPrefab.particleWindAcceleration ;
		particleWindRandomAcceleration = originalPrefab.particleWindRandomAcceleration ;
		particleFlyInitialSpeed = originalPrefab.particleFlyInitialSpeed;
		particleFlyAcceleration = originalPrefab.particleFlyAcceleration ;
		particleFlyRandomAcceleration = originalPrefab.particleFlyRandomAcceleration;
		particleRotationSpeed = originalPrefab.particleRotationSpeed ;
		particleFadeInitialValue  = originalPrefab.particleFadeInitialValue ;
		particleFadeSpeed  = originalPrefab.particleFadeSpeed ;
		particleMaxLife  = originalPrefab.particleMaxLife ;
		particleColor  = originalPrefab.particleColor ;
		useColor = originalPrefab.useColor ;
		isExplosion = originalPrefab.isExplosion ;
		maxOccurence = originalPrefab.maxOccurence ;
		spread = originalPrefab.spread ;
		cloudDensity = originalPrefab.cloudDensity ;
		generateInParentObject = originalPrefab.generateInParentObject ;
		randomGeneration = originalPrefab.randomGeneration ;
		// The first tick comes after this many frames; a source at 0 makes the next Update fire.
		frameCountBeforeNextParticle = originalPrefab.frameCountBeforeNextParticle ;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(particleGeneratorsFeatureEnabled == false)
		{
			return;
		}
		// The pre-decrement runs every frame, so the tick comes framesBetweenGeneration frames
		// after the last reset; with 1 it fires every frame. The counter is only reset after a
		// spawn, so if the random check fails it keeps dropping and the check is retried every
		// frame. For example, with 10 frames and randomGeneration 0.2, after 10 frames each frame
		// has a 20% chance.
		if(--frameCountBeforeNextParticle <= 0)
		{
			// Cloud mode always passes; single mode passes with probability randomGeneration.
			if(isExplosion || Random.value < randomGeneration)
			{
				// countOccurence is incremented before the comparison. With maxOccurence 3, the
				// ticks where the count reaches 1, 2 and 3 spawn, so there are three spawns.
				// -1 skips the check entirely.
				if(maxOccurence == -1 || ++countOccurence <= maxOccurence)
				{
					if(isExplosion)
					{
						InstantiateNewParticleCloud();
					}
					else
					{
						InstantiateNewParticle();
					}
					// Reset happens only after a spawn, which restarts the wait.
					frameCountBeforeNextParticle = framesBetweenGeneration;
				}
			} 	
	    }
	}
	
	/// <summary>
	/// Instantiates the new particle.
	/// </summary>
	private void InstantiateNewParticle()
	{
		if(particleGeneratorsFeatureEnabled == false)
		{
			return;
		}
		// Takes a particle from the pool keyed by the prefab name. In parent mode it becomes a
		// sibling of the generator; otherwise it becomes the generator's child.
		if(GameManager.Instance.resourceManager!=null && particlePrefab != null)
		{
	        SmokeParticle clone = GameManager.Instance.resourceManager.GetObjectFromPool(particlePrefab.name, particlePrefab,
				generateInParentObject? cachedTransform.parent : cachedTransform).GetComponent<SmokeParticle>();
			// As a sibling, the particle needs the generator's local position plus startPosition;
			// as a child, startPosition alone. 2*(value-0.5) maps [0,1] to [-1,1], so each axis
			// moves by up to ±randomOffset.
			clone.transform.localPosition = ( generateInParentObject? cachedTransform.localPosition + startPosition: startPosition)
			+ new Vector3(2f * (Random.value - 0.5f) * randomOffset.x, 2f * (Random.value - 0.5f) * randomOffset.y, 2f * (Random.value - 0.5f) * randomOffset.z);
	        clone.scaleSpeed = particleScaleSpeed;
			clone.scaleInitialSize = particleInitialScale;
	        clone.scaleMaxSize = scaleMaxSize;
	        clone.windInitialSpeed = particleWindInitialSpeed;
			// Here the wind acceleration is scaled by a random factor between 0 and
			// particleWindAcceleration, unlike the centred jitter used for clouds.
			clone.windAcceleration = Random.value * particleWindAcceleration;
	        clone.flyInitialSpeed = particleFlyInitialSpeed;
	        clone.flyAcceleration = particleFlyAcceleration;
	        clone.rotationSpeed = particleRotationSpeed;
	        clone.fadeInitialValue = particleFadeInitialValue;
	        clone.fadeSpeed = particleFadeSpeed;
	        clone.maxLife = particleMaxLife;
			clone.useColor = useColor;
			clone.gameObject.layer = gameObject.layer;
			clone.SetColor(particleColor);
		}
	}
	
	/// <summary>
	/// Instantiates a new particle cloud.
	/// </summary>
	public void InstantiateNewParticleCloud()
	{
		if(particleGeneratorsFeatureEnabled == false)
		{
			return;
		}
		// A cloud is always parented to the generator's parent and placed from its local position,
		// whatever generateInParentObject says.
		if(GameManager.Instance.resourceManager!=null && particlePrefab != null && cachedTransform != null)
		{
			// cloudDensity is a float, so the loop runs until i reaches it. For example, 50 gives
			// 50 particles and 2.5 gives 3.
			for(int i = 0 ; i < cloudDensity ; i++)
			{
				SmokeParticle clone = GameManager.Instance.resourceManager.GetObjectFromPool(particlePrefab.name, particlePrefab, cachedTransform.parent).GetComponent<SmokeParticle>();
		        
				// A pooled object without a SmokeParticle gives null and is skipped; the loop
				// still runs its full count.
				if(clone == null)
				{
					continue;
				}
				// spread/2 is integer division: spread 70 gives offsets in [-35, 35], while 71
				// gives [-35, 36]. z is not randomized.
				clone.transform.localPosition = cachedTransform.localPosition + startPosition + new Vector3(Random.value*spread - spread/2, Random.value*spread - spread/2, 0f);
				// Adds up to 0.3, so an initial scale of 0.5 ends up between 0.5 and 0.8.
				clone.scaleInitialSize = particleInitialScale + Random.value * 0.3f;
		        clone.scaleSpeed = particleScaleSpeed;
		        clone.scaleMaxSize = scaleMaxSize;
		        clone.windInitialSpeed = particleWindInitialSpeed;
				// Base value plus jitter centred on zero in [-r/2, r/2]. For example, 0.01 with
				// random 0.004 gives a value between 0.008 and 0.012.
				clone.windAcceleration = particleWindAcceleration + (Random.value * particleWindRandomAcceleration - particleWindRandomAcceleration /2);
		        clone.flyInitialSpeed = particleFlyInitialSpeed;
		        clone.flyAcceleration = particleFlyAcceleration + (Random.value * particleFlyRandomAcceleration - particleFlyRandomAcceleration / 2);
		        // Centred on zero so particles spin either way. For example, 0.5 gives a value
		        // between -0.25 and 0.25.
		        clone.rotationSpeed = Random.value * particleRotationSpeed - particleRotationSpeed/2;
		        clone.maxLife = particleMaxLife;
				clone.useColor = useColor;
				
		        clone.fadeInitialValue = particleFadeInitialValue;
		        clone.fadeSpeed = particleFadeSpeed;
				clone.SetColor(particleColor);
			}
	    }
	}
	
	/// <summary>
	/// Stop this instance.
	/// </summary>
	public void Stop()
	{
		// The next eligible tick raises the count to 2, which fails 2 <= 1, so nothing more spawns.
		// Particles already out are untouched, and Restart undoes this by copying the counters.
		maxOccurence = 1;
		countOccurence = 1;
	}
	
}
