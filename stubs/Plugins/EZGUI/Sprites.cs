// Stand-in for the EZ GUI toolkit: sprites (SpriteRoot, SpriteBase, AutoSpriteBase, PackedSprite), their animations and SpriteManager.
using System;
using UnityEngine;

/// <summary>How a packed sprite takes its frames from the atlas.</summary>
public enum RuntimeAtlasMode
{
	NORMAL
}

/// <summary>A sprite: keeps its colour, size, offset, anchor and hidden state and draws nothing.</summary>
[RequireComponent(typeof(MeshRenderer))]
public class SpriteRoot : MonoBehaviour
{
	public enum ANCHOR_METHOD
	{
		UPPER_LEFT,
		UPPER_CENTER,
		UPPER_RIGHT,
		MIDDLE_LEFT,
		MIDDLE_CENTER,
		MIDDLE_RIGHT,
		BOTTOM_LEFT,
		BOTTOM_CENTER,
		BOTTOM_RIGHT,
		TEXTURE_OFFSET
	}

	public Color color = Color.white;
	public float width;
	public float height;
	public Vector3 offset;
	public ANCHOR_METHOD anchor = ANCHOR_METHOD.TEXTURE_OFFSET;
	public bool hideAtStart;

	protected bool m_hidden;
	SpriteMesh m_mesh;

	public Camera renderCamera { get; set; }

	public SpriteMesh spriteMesh
	{
		get
		{
			if (m_mesh == null || m_mesh.sprite != this)
				m_mesh = new SpriteMesh(this);
			return m_mesh;
		}
	}

	public virtual Color Color
	{
		get { return color; }
		set { SetColor(value); }
	}

	protected virtual void Start()
	{
		if (hideAtStart)
			Hide(true);
	}

	public virtual void SetColor(Color c) { color = c; }

	public void SetSize(float width, float height)
	{
		this.width = width;
		this.height = height;
	}

	public void SetOffset(Vector3 offset) { this.offset = offset; }

	public void SetAnchor(ANCHOR_METHOD anchor) { this.anchor = anchor; }

	public void SetCamera(Camera c) { renderCamera = c; }

	public virtual void Hide(bool tf) { m_hidden = tf; }

	public bool IsHidden() { return m_hidden; }

	public void TruncateRight(float pct) { }

	public void TruncateLeft(float pct) { }

	public void TruncateTop(float pct) { }

	public void TruncateBottom(float pct) { }
}

/// <summary>The mesh a sprite would be drawn with; it only knows its sprite.</summary>
public class SpriteMesh
{
	public SpriteMesh(SpriteRoot sprite) { this.sprite = sprite; }

	public SpriteRoot sprite { get; private set; }
}

public class SpriteBase : SpriteRoot
{
	public virtual bool IsAnimating() { return false; }

	public void UpdateUVs() { }
}

/// <summary>
/// One animation of a sprite: a number of frames and the one shown. Frames come from art that is not
/// here, so an animation the game asks for beyond those of the sprite is a blank one of no frames.
/// </summary>
[Serializable]
public class UVAnimation
{
	public string name;
	public int index;
	public float framerate = 15f;
	public int loopCycles;
	public int frameCount;
	public bool mirrored;

	internal int m_position;

	/// <summary>Whether the frames are those of another direction, shown mirrored.</summary>
	public bool IsMirrored() { return mirrored; }

	public int GetFrameCount() { return frameCount; }

	public int GetCurPosition() { return m_position; }

	public float GetLength() { return framerate > 0f ? frameCount / framerate : 0f; }

	/// <summary>Seconds one play of the animation lasts, all loop cycles included.</summary>
	public float GetDuration() { return GetLength() * (loopCycles + 1); }

	internal UVAnimation Copy() { return (UVAnimation)MemberwiseClone(); }
}

[Serializable]
public class TextureAnim : UVAnimation
{
}

/// <summary>
/// A sprite with animations. Playing an animation ends at once on its last frame (there is nothing
/// to show in between) and calls the completion delegate.
/// </summary>
public class AutoSpriteBase : SpriteBase
{
	public delegate void AnimCompleteDelegate(SpriteBase sprite);

	public UVAnimation[] animations = new UVAnimation[0];
	public TextureAnim[] textureAnimations = new TextureAnim[0];

	// typed object so that a clone's copy of it still names the original
	object m_animationsOwner;
	int m_curAnim;
	AnimCompleteDelegate m_animComplete;

	public int CurAnimIndex
	{
		get { return m_curAnim; }
		set { m_curAnim = value; }
	}

	/// <summary>Whether the sprite is animating: setting it on plays the current animation, which ends at once.</summary>
	public bool Animating
	{
		get { return false; }
		set
		{
			if (value)
				PlayAnim(m_curAnim);
		}
	}

	public override bool IsAnimating() { return false; }

	public UVAnimation GetCurAnim() { return Animation(m_curAnim); }

	public void SetAnimCompleteDelegate(AnimCompleteDelegate del) { m_animComplete = del; }

	public void PlayAnim(int index) { PlayAnim(index, 0); }

	public void PlayAnim(int index, int frame)
	{
		UVAnimation anim = Animation(index);
		if (anim == null)
			return;
		m_curAnim = index;
		anim.m_position = Math.Max(0, anim.frameCount - 1);
		m_animComplete?.Invoke(this);
	}

	public void PlayAnim(string name)
	{
		int i = Array.FindIndex(Animations(), a => a != null && a.name == name);
		if (i >= 0)
			PlayAnim(i);
	}

	public void PlayAnim(UVAnimation anim)
	{
		int i = Array.IndexOf(Animations(), anim);
		if (i >= 0)
			PlayAnim(i);
	}

	public void PlayAnimInReverse(int index)
	{
		UVAnimation anim = Animation(index);
		if (anim == null)
			return;
		m_curAnim = index;
		anim.m_position = 0;
		m_animComplete?.Invoke(this);
	}

	public void PauseAnim() { }

	public void UnpauseAnim() { }

	public void StopAnim() { }

	public void SetFramerate(float fps)
	{
		UVAnimation anim = GetCurAnim();
		if (anim != null)
			anim.framerate = fps;
	}

	/// <summary>Shows one frame of one animation without playing it.</summary>
	public void SetFrame(int anim, int frame)
	{
		UVAnimation a = Animation(anim);
		if (a == null)
			return;
		m_curAnim = anim;
		a.m_position = frame;
	}

	/// <summary>Shows one frame of the current animation.</summary>
	public void SetFrame(int frame) { SetFrame(m_curAnim, frame); }

	/// <summary>This sprite's own animations (a copy of the original's once cloned, as Unity's copy is deep).</summary>
	UVAnimation[] Animations()
	{
		if (!ReferenceEquals(m_animationsOwner, this))
		{
			m_animationsOwner = this;
			animations = animations == null ? new UVAnimation[0] : Array.ConvertAll(animations, a => a?.Copy());
		}
		return animations;
	}

	UVAnimation Animation(int index)
	{
		if (index < 0)
			return null;
		UVAnimation[] anims = Animations();
		if (index >= anims.Length)
		{
			int old = anims.Length;
			Array.Resize(ref anims, index + 1);
			for (int i = old; i < anims.Length; i++)
				anims[i] = new UVAnimation { index = i };
			animations = anims;
		}
		if (anims[index] == null)
			anims[index] = new UVAnimation { index = index };
		return anims[index];
	}
}

public class PackedSprite : AutoSpriteBase
{
	public RuntimeAtlasMode runtimeAtlasMode = RuntimeAtlasMode.NORMAL;
}

/// <summary>Makes sprites from prefabs; there is no drawing order to sort.</summary>
public class SpriteManager : MonoBehaviour
{
	public SpriteRoot CreateSprite(GameObject prefab)
	{
		var go = (GameObject)Instantiate(prefab);
		go.transform.parent = transform;
		// missing art is a blank placeholder: a prefab without a sprite makes a blank one
		return go.GetComponent<SpriteRoot>() ?? go.AddComponent<PackedSprite>();
	}

	public void SortDrawingOrder() { }
}

/// <summary>A sprite with one fixed frame.</summary>
public class Sprite : SpriteBase
{
}
