using System;
using System.Collections.Generic;
using System.Collections;

using UnityEngine;
using SOLNOZO.Model;

class PetBehaviour : MonoBehaviour {
	// One sprite for each direction
	private const int IDLE_ANIM_OFFSET = 8;
	private const int DIR_ANIM_COUNT = 8;
	private const int INVOKE_ANIM_ID = 17;
	private const int SPECIAL_ATTACK_ANIM_ID = 16;

	private const	float	MIN_MOVE = 0.001f;
	private const	float	DEFAULT_DISTANCE = 35f;
	private const	float	IDLE_ACTIVATION_MIN = 0.5f; // Min time before starting to move when idle
	private const	float	IDLE_ACTIVATION_MAX = 2f;	// Max time before starting to move when idle
	private const	float	IDLE_ANGULAR_SPEED = 60f;	// Speed at which it will move when idle, in deg/s
	private const	float	IDLE_ANGLE_RANGE = 720f;	// Maximum angle for a idle move


	// Prefab name for each pet type
	private static readonly string[] PREFAB_NAMES = {
		"Whog",
		"Jaws"
	};
	
	public static string GetPrefabName(HeroStats.Pet petType) {
		int index = (int) petType - 1;
		if ( index < 0 || index >= PREFAB_NAMES.Length) {
			Debug.LogError("Trying to get prefab name for unknown pet");
			return null;
		}
		
		return PREFAB_NAMES[index]; 
	}

	// Internal
	private PackedSprite	m_sprite;
	private int 			m_spriteDirection;
	private	float 			m_dist;	// Default dist from origin
	private	float 			m_angle;
	private Vector3 		m_lastOriginPos;
	private Transform		m_origin;
	private float			m_zOffset;

	private float			m_idleTimer;
	private float			m_idleAngleLeft;
	private float			m_idleSign;	// +1 or -1

	private bool			m_animating;

	// Distance
	public void SetOrigin(Transform origin, float distance = DEFAULT_DISTANCE) {
		m_origin = origin;
		m_dist = distance;

		UpdatePosition();
	}

	void Awake() {
		m_spriteDirection = UnityEngine.Random.Range(0, DIR_ANIM_COUNT);
		m_angle = UnityEngine.Random.Range(0f, 360f);
		m_dist = DEFAULT_DISTANCE;
		m_sprite = GetComponent<PackedSprite>();
	}

	void Update() {
		// Not initialized?
		if (m_origin == null) {
			return;
		}

		Vector3 diff = ((Vector3)m_origin.localPosition) - m_lastOriginPos;

		bool moving = false;
		if (diff.sqrMagnitude > MIN_MOVE) {
			// Moving
			m_idleTimer = m_idleAngleLeft = 0;
			moving = true;
		} else {
			// Idle
			if (!m_animating) {
				moving = UpdateIdle();
			}
		}
		
		if (moving) {
			UpdateDirection(UpdatePosition());
		}

		// animation, if not performing an specific animation
		if ( !m_animating ) {
			SetAnim(moving);
		}
	}



	// IDLE BEHAVIOUR
	private bool UpdateIdle() {
		if (m_idleTimer <= 0) {
			if (m_idleAngleLeft == 0) {
				// We finished moving
				// Reset for next iteration
				SetupIdle();
			} else {
				// Update angle, idle move
				MoveAround();
				return true;
			}
		} else {
			// Still waiting
			m_idleTimer -= Time.deltaTime;
		}

		return false;
	}

	// Move in circle in one direction for idleAngleLeft
	private void MoveAround() {
		float delta = Mathf.Min(m_idleAngleLeft, IDLE_ANGULAR_SPEED * Time.deltaTime);
		m_idleAngleLeft -= delta;
		m_angle += m_idleSign * delta;
	}

	// Setup params for a new idle loop
	private void SetupIdle() {
		m_idleTimer = UnityEngine.Random.Range(IDLE_ACTIVATION_MIN, IDLE_ACTIVATION_MAX);
		m_idleAngleLeft = UnityEngine.Random.Range(0, IDLE_ANGLE_RANGE);
		m_idleSign = (UnityEngine.Random.value < 0.5f ? -1 : 1);
	}

	private void UpdateDirection(Vector3 moveDelta) {
		// Atan2 return an angle [pi,-pi] where 0 is "facing" the X half-axis and pi/2 the Y half-axis
		// with positive values being counter-clockwise
		float angle = -Mathf.Atan2(moveDelta.y, moveDelta.x) + 3 * Mathf.PI / 2; // [0,2PI], 0 is upwards
		
		float angleStep = 2 * Mathf.PI / DIR_ANIM_COUNT; // in rad
		m_spriteDirection = Mathf.RoundToInt(angle / angleStep) % DIR_ANIM_COUNT;
	}

	// Update animation
	private void SetAnim(bool moving) {
		int animId = m_spriteDirection + (moving ? 0 : IDLE_ANIM_OFFSET);
		if (m_sprite.CurAnimIndex != animId) {
			m_sprite.PlayAnim(animId);
		}
	}
	// Returns the delta of the movement
	private Vector3 UpdatePosition() {
		Vector3 oldPos = transform.localPosition;

		// Move it in a circle around origin
		Vector3 pos = Quaternion.AngleAxis(m_angle, Vector3.forward) * Vector3.left;
		pos *= m_dist;

		// isometric y squeeze
		pos.y *= 0.696969696f; // 23/33
		pos += m_origin.localPosition;		

		// update z (y line based) based on y, default depth plus manual offset
		pos.z = (pos.y - 1483f) * 0.001f + m_zOffset;
		
		transform.localPosition = pos;

		m_lastOriginPos = m_origin.localPosition;
		return pos - oldPos;
	}


	//
	// Animation
	// 
	public void PrepareFall() {
		m_animating = true;
		m_sprite.SetFrame(INVOKE_ANIM_ID, 0);
	}

	public void AnimateFall() {
		// Play until the end of the animation
		this.StartSecureCoroutine(PlayAnimation(INVOKE_ANIM_ID));
	}

	public void AnimateSpecialAttack() {
		this.StartSecureCoroutine(PlayAnimation(SPECIAL_ATTACK_ANIM_ID));
	}

	private IEnumerator PlayAnimation(int animationId) {
		m_animating = true;
		m_sprite.PlayAnim(animationId);

		float animTime = m_sprite.animations[animationId].GetLength();
		yield return new WaitForSeconds(animTime);

		m_animating = false;
	}

	public void Fade() {
		this.StartSecureCoroutine(AnimationManager.Fade(gameObject, 0.5f));
	}

	public void Appear() {
		this.StartSecureCoroutine(AnimationManager.FadeIn(gameObject, 0.5f, 1f));
	}

	public void SetZOffset( float offset ) {
		m_zOffset = offset;
	}
}
