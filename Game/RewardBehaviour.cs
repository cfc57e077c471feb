/*
 * Animates a reward pickup in two phases, driven by a life counter that grows by 50 per second.
 * During the first collectLifeTime units the sprite rises or arcs to one side, fades in and counts
 * its label up to extraQuantity. After that it flies along an eased curve to targetObject,
 * refreshes progressBar near the end and, once past lifetime, triggers animateObject and removes
 * itself. Init and Destroy keep a device-wide count of active effects, and Destroy resets fields
 * before pooling the object so it can be reused.
 */
using UnityEngine;
using System;


//Destroys the object after a specified lifetime
//Adjustable lifetime variable

public class RewardBehaviour : MonoBehaviour {

	private ParticleGenerator startParticleGenerator;
	private PackedSprite packedSprite;
	private SpriteText text;

	public bool fallOnSide, onlyFountain, forceTargetPos;
	private Vector3 start, intermediate, destination, delta;

	public float heightFirstLoot = 130;
	public float collectLifeTime = 30;
	public float lifetime = 100;
	private float life, speed = 10, gravity = .5f, direction, extraQuantity;

	public ProgressBarBehaviour progressBar;
	public Transform targetObject;
	public UIPanel animateObject;
	public Transform cachedTransform;

	public void Init(Vector3 startPoint, float extraQuantity, bool onlyFountain = false)
	{
		if(Device.IsFeatureInstanceAvailable(Device.GameFeature.RewardBehaviourEffect))
		{
			cachedTransform = transform;
			Device.ChangeFeatureCount(Device.GameFeature.RewardBehaviourEffect, 1);
			
			packedSprite = GetComponent<PackedSprite> ();
			text = cachedTransform.FindChild("Count Label").GetComponent<SpriteText>();
			start = startPoint;
			cachedTransform.position = new Vector3(cachedTransform.position.x, cachedTransform.position.y, -3);
			this.onlyFountain = onlyFountain;
			this.extraQuantity = extraQuantity;

			if(progressBar != null || targetObject != null)
			{
				text.Hide(false);
			}
			else if(!onlyFountain || extraQuantity == 0)
			{
				text.Hide(true);
			}

			// lifetime now marks the end of the flight phase, counted from zero; Destroy subtracts
			// collectLifeTime again so a pooled object's lifetime doesn't grow with each reuse.
			lifetime += collectLifeTime;
			// direction ranges from -4 to 4 and speed from 10 to 13; only the fallOnSide arc uses
			// them.
			direction = UnityEngine.Random.value * 8 - 4;
			speed += UnityEngine.Random.value * 3;
			life = 0;
			text.Text = "+" + (!fallOnSide? (int)(extraQuantity * Mathf.Min(life / (collectLifeTime-3), 1)) : extraQuantity);
		}
		else
		{
			// The count is raised even when no effect slot is free, so the decrement in Destroy
			// keeps it balanced.
			Device.ChangeFeatureCount(Device.GameFeature.RewardBehaviourEffect, 1);
			lifetime += collectLifeTime;

			Destroy();
		}
	}

	private void Update()
	{
		// start stays zero unless Init took its first branch, so an object that was never set up
		// stays still.
		if (start != Vector3.zero)
		{
			// At 50 units per second, the default collectLifeTime of 30 lasts 0.6 s.
			life += 50 * Time.deltaTime;

			if (life < collectLifeTime)
			{
				if(fallOnSide)
				{
					cachedTransform.localPosition += new Vector3(direction, speed, 0);
					speed -= gravity;
				}
				else if(life < 11)
				{
					cachedTransform.localPosition += new Vector3(0, 30, 0);
				}

				if(!text.IsHidden())
				{
					// The label reaches the full amount at life = collectLifeTime - 3; with 30 and
					// extraQuantity 100, it shows +50 at life 13.5.
					text.Text = "+" + (!fallOnSide? (int)(extraQuantity * Mathf.Min(life / (collectLifeTime-3), 1)) : extraQuantity);
				}

				packedSprite.Color = new Color(text.Color.r, text.Color.g, text.Color.b, Mathf.Min(life / (collectLifeTime / 1.5f), 1));
			}
			else
			{
				if(onlyFountain || extraQuantity == 0)
				{
					Destroy();
					return;
				}

				// The flight's start and destination are captured once, on the first frame of this
				// phase, because intermediate is zero until then.
				if(intermediate == Vector3.zero && targetObject != null)
				{
					if(progressBar != null && !forceTargetPos)
					{
						// Convert Progress Bar in world position
						destination = Camera.main.ScreenToWorldPoint(Device.GetCamera(Device.Cameras.Gui).WorldToScreenPoint(targetObject.position - new Vector3(60, 0, 0)));
					}
					else
					{
						destination = targetObject.position;
					}

					intermediate = cachedTransform.position;
					delta = destination - intermediate;
				}

				float progress = 1;
				float progressSquared = 0;
				float easing = 0;
				
				if(Math.Abs(lifetime - collectLifeTime) > float.Epsilon)
				{
					// progress runs from 0 to 1 across the flight; x moves by progress^3.5 of
					// delta and y by progress^2.5, which curves the path.
					progress = (life - collectLifeTime) / (lifetime - collectLifeTime);

					if (progress > 0)
					{
						progressSquared = progress*progress;
						easing = Mathf.Pow(progress, 1.5f);

						cachedTransform.position = intermediate + new Vector3(delta.x * progressSquared, delta.y * progress, 0) * easing;
					}
				}

				// The bar is refreshed 4 units (0.08 s) before the end, then cleared so it updates
				// only once.
				if(progressBar != null && life + 4 >= lifetime)
				{
					progressBar.UpdateToNewValue();
					progressBar = null;
				}
				
				if (life > lifetime)
				{
					if(animateObject != null)
					{
						animateObject.BringIn();
					}
					
					Destroy();
				}
			}
		}
	}

	public void Destroy()
	{
		Device.ChangeFeatureCount(Device.GameFeature.RewardBehaviourEffect, -1);

		Poolable poolable = GetComponent<Poolable>();

		if (poolable != null && poolable.IsPoolable())
		{
			life = 0;
			speed = 10;
			lifetime -= collectLifeTime;
			intermediate = Vector3.zero;
			delta = Vector3.zero;
			progressBar = null;
			targetObject = null;
			animateObject = null;

			GameManager.Instance.resourceManager.AddToObjectPool(name, gameObject, transform.parent);
		}
		else
		{
			DestroyImmediate(this.gameObject);
		}
	}

}
