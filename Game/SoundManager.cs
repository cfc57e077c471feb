/*
 * Plays music and effects through one persistent object that owns 16 AudioSource channels, reached
 * through Instance, which creates it on first use. Music and effect requests run as coroutines
 * that load clips by table index from SoundStats into the clips cache, then take the first idle
 * channel through PlayClip. Each channel keeps a start volume, target volume, start time and
 * duration; SetVolume records these and Update interpolates between them every frame, stopping
 * channels that have faded to zero. musicChan marks the one channel that keeps playing across
 * scene loads, while every other channel and the clip cache are reset when a level loads.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SOLNOZO.Model;

public class SoundManager : MonoBehaviour
{
	// Sounds
	public const int MUSIC_EDIT_MODE = 100;
	public const int MUSIC_BATTLE_MODE = 101;
	public const int MUSIC_WIN_MODE = 102;
	public const int MUSIC_LOSE_MODE = 103;
	public const int MUSIC_STAR_MODE = 104;
	
	/// <summary>
	/// Effect constants are keys into the SoundStats table, each selecting a file name and volume
	/// row.
	/// </summary>
	public const int SOUND_BUILDING_EXPLOSION = 74;
	public const int SOUND_BUILDER_BUILD = 30;
	public const int SOUND_BUILDER_BUSY = 31;
	public const int SOUND_BUILDER_DELETE = 32;
	public const int SOUND_HELI_ENGINE = 55;
	public const int SOUND_IMPACT_ARROW = 119;
	public const int SOUND_IMPACT_SHEEP = 107;
	public const int SOUND_IMPACT_FIREBALL = 113;
	public const int SOUND_IMPACT_HAMMER = 75;
	public const int SOUND_IMPACT_TOWER_MAGIC = 108;
	public const int SOUND_IMPACT_PIG = 105;
	
	public const int SOUND_BUILDING_CANON_SHOT = 01;
	public const int SOUND_BUILDING_CHICKEN_SHOT = 05;
	public const int SOUND_BUILDING_SHEEP_SHOT = 09;
	public const int SOUND_BUILDING_SORCERESS_SHOT = 109;
	public const int SOUND_BUILDING_PIG_SHOT = 106;
	public const int SOUND_BUILDING_DRAGON_APPEAR = 127;
	public const int SOUND_BUILDING_DRAGON_FIRE = 128;
	public const int SOUND_BUILDING_LOKIS_LENS_FIRE = 144;
	public const int SOUND_BUILDING_SHOCKWAVE_HIT = 145;

	public const int SOUND_TRAP_COW_LAUNCH = 129;
	public const int SOUND_TRAP_LIGHTNING_LAUNCH = 130;
	public const int SOUND_TRAP_LIGHTNING_HIT = 131;
	public const int SOUND_TRAP_ROCKET_LAUNCH = 132;
	public const int SOUND_TRAP_MOLE_DIGGING = 12;
	public const int SOUND_TRAP_MOLE_EXPLOSION = 107;

	public const int SOUND_TROOP_TRUMPETER_WALK1 = 125;
	public const int SOUND_TROOP_TRUMPETER_WALK2 = 126;
	
	public const int SOUND_TRAIN_ALL = 76;
		
	public const int SOUND_UI_CLICK = 72;
	public const int SOUND_UI_OPEN_POPUP = 84;
	public const int SOUND_UI_CLOSE_POPUP = 77;
	public const int SOUND_UI_COLLECT_BEER = 70;
	public const int SOUND_UI_COLLECT_GOLD = 83;
	public const int SOUND_UI_COLLECT_NECTAR = 85;
	public const int SOUND_UI_MOVE_BUILDING = 82;
	public const int SOUND_UI_SELECT_BUILDING = 79;
	public const int SOUND_UI_FINISH_BUILDING = 78;
	public const int SOUND_UI_DROP_TROOP = 86;
	
	public const int SOUND_HERO_DEATH = 140;
	
	public const int SOUND_SPECIAL_ATTACK_FENRIR						 = 135;
	public const int SOUND_SPECIAL_ATTACK_THOR_1						 = 138;
	public const int SOUND_SPECIAL_ATTACK_THOR_2						 = 139;
	public const int SOUND_SPECIAL_ATTACK_VALKYRIE				 = 142;
	public const int SOUND_SPECIAL_ATTACK_RAGNAR				 = 147;
	public const int SOUND_SPECIAL_ATTACK_DEATH_TOUCH			 = 151;
	public const int SOUND_SPECIAL_ATTACK_GRENDEL_SPIN		= 155;
	public const int SOUND_SPECIAL_ATTACK_GRENDEL_HIT			= 156;
	public const int SOUND_SPECIAL_ATTACK_FEAST_FOR_CROWS			= 147;
	
	/// <summary>
	/// Checked only when a request starts, so clearing them leaves audio that is already playing
	/// untouched.
	/// </summary>
	public static bool playMusic = true;
	public static bool playSound = true;
	
	public static string cdnUrl;
	
	/// <summary>
	/// Cache of loaded clips by table index, filled by PreloadSoundSequence and emptied on every
	/// level load.
	/// </summary>
	public Dictionary<int, AudioClip> clips = new Dictionary<int, AudioClip>();
	static GameObject sGameObj;
	AudioSource[] sources;
	/// <summary>
	/// Per-channel fade state read by Update: the volume at fade start, the target volume, the
	/// start time, and the duration in seconds.
	/// </summary>
	float[] oldVolume;
	float[] newVolume;
	float[] transitionStart;
	float[] transitionTime;
	/// <summary>
	/// Channel holding the current music, or -1 before any music has started.
	/// </summary>
	int musicChan = -1;

	Transform cam;
	SoundStats soundStats;

	private SoundManager()
	{
	}

	// Use this for initialization
	void Awake()
	{
		// Awake runs inside the AddComponent call in Instance, after sGameObj has been assigned,
		// so it is already set here; keeping it alive across loads lets the music continue.
		DontDestroyOnLoad(sGameObj);
		
		// create 16 AudioSources
		sources = new AudioSource[16];			
		for(int i = 0; i < sources.Length; ++i)
		{
			sources[i] = sGameObj.AddComponent(typeof(AudioSource)) as AudioSource;
		}
		
		soundStats = SoundStats.LoadFromResource("SoundStats");
		// Requires an object named CameraMain in the scene; it is looked up again after every
		// level load.
		cam = GameObject.Find("CameraMain").transform;
		transform.position = cam.position;
		
		oldVolume = new float[sources.Length];
		newVolume = new float[sources.Length];
		transitionStart = new float[sources.Length];
		transitionTime = new float[sources.Length];
		
		for(int i = 0; i < sources.Length; ++i)
		{
			oldVolume[i] = 1.0f;
			newVolume[i] = 1.0f;
			transitionStart[i] = 0.0f;
			// A tiny nonzero duration makes the ratio in Update reach 1 at once instead of
			// dividing by zero.
			transitionTime[i] = 0.00001f;
		}
	}
	
	public static SoundManager Instance
    {
        get
        {
            // The first access builds the object, and later accesses return the component already
            // attached to it.
            if(sGameObj == null)
            {
                // create new
                sGameObj = new GameObject();
				sGameObj.name = "SoundManager";
				sGameObj.AddComponent(typeof(SoundManager));
				return sGameObj.GetComponent(typeof(SoundManager)) as SoundManager;
            }
			else
			{
				// get current	
				return sGameObj.GetComponent(typeof(SoundManager)) as SoundManager;
			}
        }
    }
	
	void OnLevelWasLoaded(int level)
	{
		cam = GameObject.Find("CameraMain").transform;
		// Only the music channel survives a scene change; all effects are cut.
		for(int i = 0; i < sources.Length; ++i)
		{
			if(i != musicChan)
			{
				sources[i].Stop();
			}
		}
		// Clips for the old scene are dropped, so later requests load them again through
		// PreloadSoundSequence.
		clips.Clear();
	}
	
	void Update()
	{
		// The sources sit on this object, so following the camera keeps them at the listener
		// position.
		transform.position = cam.position;
		for (int i = 0; i < sources.Length; i++)
		{
			if (sources[i].volume != newVolume[i])
			{
				// Example: fading from 0 to 0.5 over 5 s, 2.5 s after the start gives a ratio of
				// 0.5 and a volume of 0.25; the ratio is capped at 1, so the volume never
				// overshoots.
				sources[i].volume = Mathf.Lerp(oldVolume[i], newVolume[i], Mathf.Min(1.0f, (Time.time - transitionStart[i]) / transitionTime[i]));
				if (sources[i].volume == newVolume[i])
				{
					// Once the target is reached, the fade is finished and the interpolation stops
					// running.
					oldVolume[i] = newVolume[i];
				}
			}
			// A channel faded to silence is stopped, which frees it for PlayClip.
			if (newVolume[i] <= 0.0f && sources[i].volume <= 0.0f && sources[i].isPlaying)
			{
				sources[i].Stop();
			}
		}
	}
	
	public void SetVolume(int i, float newVol)
	{
		// Setting the start and target to the same value makes the change immediate, with no fade.
		oldVolume[i] = newVol;
		newVolume[i] = newVol;
		sources[i].volume = newVol;
	}
	
	public void SetVolume(int i, float newVol, float time)
	{
		// The fade starts from the current volume, so an interrupted fade continues smoothly from
		// where it is.
		oldVolume[i] = sources[i].volume;
		newVolume[i] = newVol;
		transitionStart[i] = Time.time;
		transitionTime[i] = time;
	}
	
	public void SetVolume(AudioClip c, float newVol)
	{
		for(int i = 0; i < sources.Length; ++i)
		{
			// Applies to every source holding the clip, including stopped ones that still
			// reference it.
			if (sources[i].clip == c)
			{
				oldVolume[i] = newVol;
				newVolume[i] = newVol;
				sources[i].volume = newVol;
			}
		}
	}
	
	public void SetVolume(AudioClip c, float newVol, float time)
	{
		for(int i = 0; i < sources.Length; ++i)
		{
			if (sources[i].clip == c)
			{
				oldVolume[i] = sources[i].volume;
				newVolume[i] = newVol;
				transitionStart[i] = Time.time;
				transitionTime[i] = time;
			}
		}
	}
	
	public void SetPitch(int i, float newPitch)
	{
		sources[i].pitch = newPitch;
	}
	
	public int PlayClip(AudioClip c, float vol, bool loop)
	{
		// play a clip on any available audio source
		for (int i = 0; i < sources.Length; i++)
		{
			AudioSource source = sources[i];
			if (!source.isPlaying)
			{
				source.clip = c;
				source.loop = loop;
				// Sources are reused, so pitch and volume left over from an earlier sound are
				// reset here.
				SetVolume(i, vol);
				SetPitch(i, 1.0f);
				source.Play();
				return i;	
			}
		}
		// no source available
		return -1;
	}
	
	public int PlayClip(AudioClip c, int mask, float vol, bool loop)
	{
		// play a clip on any available audio source
		for (int i = 0; i < sources.Length; i++)
		{
			// Bit i allows channel i; for example, mask 6 (binary 0110) lets only channels 1 and 2
			// be used.
			if ((mask & (1 << i)) > 0 && !sources[i].isPlaying)
			{
				sources[i].clip = c;
				sources[i].loop = loop;
				SetVolume(i, vol);
				SetPitch(i, 1.0f);
				sources[i].Play();
				return i;
			}
		}
		// no source available
		return -1;
	}
	
	public void StopClip(AudioClip c)
	{
		foreach(AudioSource source in sources)
		{
			if (source.clip == c && source.isPlaying)
			{
				source.Stop();
			}
		}
	}
	
	/// <summary>
	/// Stops only the first playing source with this clip, leaving other copies running.
	/// </summary>
	public void StopOneClip(AudioClip c)
	{
		foreach(AudioSource source in sources)
		{
			if (source.clip == c && source.isPlaying)
			{
				source.Stop();
				break;
			}
		}
	}
	
	public void StopChannel(int i)
	{
		sources[i].Stop();
	}

	public void StopAllSounds(){
		for(int i = 0; i < sources.Length; ++i)
		{
			if(i != musicChan){
				sources[i].Stop();
			}
		}
	}
	
	public void FadeMusic(float volume, float time)
	{
		if(musicChan >= 0)
		{
			SetVolume(musicChan, volume, time);	
		}
	}
	
	public void PlayMusic(int index)
	{
		if(playMusic)
		{
			StartCoroutine(LoadMusicSequence(index));
		}
	}

	public void PlaySound(int index)
	{
		if(playSound)
		{
			// At most 3 copies of the same clip play at once; a fourth request is dropped.
			StartCoroutine(PlaySoundSequence(index, false, 3));
		}
	}
	
	public void PlayRandomSound(int[] sounds, bool alteratePitch)
	{
		// The integer Range excludes its maximum, so any entry from 0 to Length - 1 can be chosen.
		int rand = UnityEngine.Random.Range(0, sounds.Length);
		if(playSound)
		{
			StartCoroutine(PlaySoundSequence(sounds[rand], alteratePitch, 3));
		}
	}	

	public void PlayRandomSound(int[] sounds, int maxRead)
	{
		int rand = UnityEngine.Random.Range(0, sounds.Length);
		if(playSound)
		{
			StartCoroutine(PlaySoundSequence(sounds[rand], false, maxRead));
		}
	}
	
	public void PlayLoopedSound(int index)
	{
		if(playSound)
		{
			// The string form is used so that StopLoopedSound can stop this coroutine by name.
			StartCoroutine("PlayLoopedSoundSequence", index);
		}
	}
	
	public void StopLoopedSound(int index)
	{
		{
			// If the clip is loaded, one playing copy is stopped; otherwise the loop may still be
			// waiting on its load, so the pending coroutines are stopped instead.
			if(clips.ContainsKey(index))
			{
				StopOneClip(clips[index]);
			}
			else
			{
				StopCoroutine("PlayLoopedSoundSequence");
			}
		}
	}

	public IEnumerator LoadMusicSequence(int index)
	{
		// wait to preload sound
		yield return StartCoroutine(PreloadSoundSequence(index));
		// check if preload was successful
		if(clips.ContainsKey(index))
		{
			int oldChan = musicChan;
			// The new track starts silent on a free channel and rises to 0.5 over 5 s.
			int newChan = PlayClip(clips[index], 0.0f, true);
			if(newChan >= 0)
			{
				if(oldChan >= 0)
				{
					// The old music fades out over 1 s, and Update stops it once it is silent.
					SetVolume(oldChan,0.0f,1.0f);
				}
				musicChan = newChan;
				SetVolume(musicChan, 0.5f, 5.0f);
			}
		}
	}
	
	IEnumerator PlaySoundSequence(int index, bool alteratePitch, int maxRead)
	{
		if (!clips.ContainsKey(index))
		{
			yield return StartCoroutine(PreloadSoundSequence(index));
		}
		// The clip can still be missing if the table has no row for this index, in which case
		// nothing plays.
		if(clips.ContainsKey(index) && CheckMaxRead(clips[index], maxRead))
		{
			int soundChannel = PlayClip(clips[index], 0.6f * soundStats.GetVolume(index), false);
			if (soundChannel >= 0)
			{
				if (alteratePitch)
				{
					// Gives a pitch between 0.95 and 1.05, so repeated effects vary slightly.
					SetPitch(soundChannel, 1.05f - Random.value * 0.1f);
				}
			}
		}
	}
		
	IEnumerator PlayLoopedSoundSequence(int index)
	{
		if (!clips.ContainsKey(index))
		{
			yield return StartCoroutine(PreloadSoundSequence(index));
		}
		if(clips.ContainsKey(index))
		{
			PlayClip(clips[index], 0.6f * soundStats.GetVolume(index), true);
		}
	}
	
	IEnumerator PreloadSoundSequence(int index)
	{
		if (!clips.ContainsKey(index))
		{
			string filename = soundStats.GetFilename(index);
			if(filename != null)
			{
				// Resources.Load takes paths without an extension, so the last four characters are
				// removed.
				filename = filename.Substring(0, filename.Length - 4); // Remove .ogg extention
				AudioClip clip = Resources.Load(filename) as AudioClip;
				// The add happens before any yield, so a repeated index in the same frame already
				// finds its key cached and is skipped.
				clips.Add(index, clip);
				yield break;
			}
		}
	}
	
	bool CheckMaxRead(AudioClip clip, int maxRead)
	{
		// Counts the sources currently playing this clip; for example, with maxRead 3 and 3
		// playing copies, the result is false.
		int usages = 0;
		for(int i = 0; i < sources.Length; ++i)
		{
			if(sources[i].clip == clip)
			{
				if(sources[i].isPlaying)
				{
					usages++;
				}
			}
		}
		if(usages < maxRead)
		{
			return true;
		}
		return false;
	}
	
	public void PrealoadFightSounds(List<int> attackerSounds){
		List<int> fightSounds = new List<int>(){
			SOUND_BUILDING_EXPLOSION,
			SOUND_BUILDING_CANON_SHOT,
			SOUND_BUILDING_CHICKEN_SHOT,
			SOUND_BUILDING_SHEEP_SHOT,
			SOUND_BUILDING_SORCERESS_SHOT,
			SOUND_BUILDING_PIG_SHOT,
			SOUND_BUILDING_LOKIS_LENS_FIRE,
			SOUND_BUILDING_SHOCKWAVE_HIT,
			SOUND_HELI_ENGINE,
			SOUND_BUILDING_DRAGON_APPEAR,
			SOUND_BUILDING_DRAGON_FIRE,
			SOUND_TRAP_COW_LAUNCH,
			SOUND_TRAP_LIGHTNING_LAUNCH,
			SOUND_TRAP_LIGHTNING_HIT,
			SOUND_TRAP_ROCKET_LAUNCH,
			SOUND_TRAP_MOLE_DIGGING,
			SOUND_TRAP_MOLE_EXPLOSION,
			SOUND_TROOP_TRUMPETER_WALK1,
			SOUND_TROOP_TRUMPETER_WALK2,
			SOUND_IMPACT_ARROW,
			SOUND_IMPACT_SHEEP,
			SOUND_IMPACT_FIREBALL,
			SOUND_IMPACT_HAMMER,
			SOUND_IMPACT_TOWER_MAGIC,
			SOUND_IMPACT_PIG,
			MUSIC_STAR_MODE,
			SOUND_SPECIAL_ATTACK_FENRIR,
			SOUND_SPECIAL_ATTACK_THOR_1,
			SOUND_SPECIAL_ATTACK_THOR_2,
			SOUND_SPECIAL_ATTACK_VALKYRIE,
			SOUND_SPECIAL_ATTACK_FEAST_FOR_CROWS,
			SOUND_HERO_DEATH,
			SOUND_UI_DROP_TROOP
		};
		fightSounds.AddRange(attackerSounds);
		// Adds indices 35 to 47 inclusive, 13 more entries.
		for(int i = 35; i <= 47; i++){
			fightSounds.Add(i);
		}
		// Indices already cached or repeated in the list are skipped by PreloadSoundSequence.
		for(int i = 0; i < fightSounds.Count; i++){
			StartCoroutine(PreloadSoundSequence(fightSounds[i]));
		}
	}
}
