/*
 * The game's fixed settings in one place. Numbers the code reads by kind come from Get<T>, where
 * Type names the setting: the camera's orthographic size at full zoom-in and at full zoom-out of
 * the village and battle maps (the map starts at 750, half-way between the two). The keys of the
 * outside services (Chartboost, AdX, HoneyTracks) belong to the vendor accounts and are not part
 * of the source, so they stay empty here. The last three settings are the keys of the server
 * protocol: PostXorKey for the POST bodies (see HTTPProtocol) and TripleDESKey/TripleDESIV for the
 * ids and logins the requests encrypt (see TD.Encryption.TripleDESCoder). The game server must use
 * the same values.
 */
using System;
using System.Collections.Generic;

public static class GameSettings
{
	public enum Type
	{
		ZoomIn,
		ZoomOut
	}

	private static readonly Dictionary<Type, object> values = new Dictionary<Type, object>
	{
		{ Type.ZoomIn, 500f },
		{ Type.ZoomOut, 1000f }
	};

	/// <summary>
	/// The setting of the given kind as a T (for example Get<float>(Type.ZoomIn)).
	/// </summary>
	public static T Get<T>(Type type)
	{
		return (T)Convert.ChangeType(values[type], typeof(T));
	}

	public static string ChartboostAppID
	{
		get { return string.Empty; }
	}

	public static string ChartboostAppSignature
	{
		get { return string.Empty; }
	}

	public static string AdXClientID
	{
		get { return string.Empty; }
	}

	public static string AdXAppId
	{
		get { return string.Empty; }
	}

	public static string HoneyTracksApiKey
	{
		get { return string.Empty; }
	}

	/// <summary>
	/// XOR key of the POST bodies: its UTF-8 bytes, repeated over the body.
	/// </summary>
	public static string PostXorKey
	{
		get { return "post-body-xor-key"; }
	}

	/// <summary>
	/// Triple-DES key: the UTF-8 bytes of these 24 characters.
	/// </summary>
	public static string TripleDESKey
	{
		get { return "game-server-tripledes-k1"; }
	}

	/// <summary>
	/// Triple-DES initialisation vector: the UTF-8 bytes of these 8 characters.
	/// </summary>
	public static string TripleDESIV
	{
		get { return "tdes-iv1"; }
	}
}
