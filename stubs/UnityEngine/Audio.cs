// Stand-in for the Unity engine: audio sources and clips. They keep their values and play no sound.
namespace UnityEngine
{
	/// <summary>A sound asset; there is no sound data, so a clip lasts no time.</summary>
	public sealed class AudioClip : Object
	{
	}

	/// <summary>
	/// Keeps its clip, volume, pitch and loop flag. Playing makes no sound: a looping clip plays
	/// until Stop, any other is over at once (a clip holds no sound).
	/// </summary>
	public sealed class AudioSource : Behaviour
	{
		bool m_playing;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }

		public bool isPlaying { get { return m_playing && clip != null && loop; } }

		public void Play() { m_playing = true; }

		public void Stop() { m_playing = false; }
	}
}
