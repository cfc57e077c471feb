/*
 * Answers what the game needs to know about the device it runs on. This build is the Android one
 * (GameManager.GetEnvironment), so the device is a mobile one, never an iPad and never a Retina
 * display; the screen's shape comes from Screen.
 *
 * Cameras: the scene's cameras are found by the names of their objects, kept until ClearCameras
 * (called after every level load) or until the found camera is destroyed. A list camera draws one
 * scroll list or text field only: AdjustListCameraToDestination gives it the viewport of the
 * screen rectangle the destination covers as the GUI camera sees it, with the orthographic size
 * and position that keep the GUI camera's scale, so the list is drawn where the GUI would draw it
 * and clipped to its area. The OnlyWidth form clips sideways only and keeps the full height.
 *
 * Features: the optional effects and decorations, each with the number of instances this device
 * may show at once. A device with a single processor core gets the reduced set (no decorations,
 * fewer particles and reward fountains, the simple terrain); every other one gets them all.
 * IsFeatureEnabled is true while the limit is above zero, FeatureMaxCount gives the limit, and
 * ChangeFeatureCount / IsFeatureInstanceAvailable count the live instances against it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Device
{
	public enum Cameras
	{
		Gui,
		List,
		List2,
		ChatInput,
		ChatOutput,
		Tutorial
	}

	public enum GameFeature
	{
		BulletImpactParticles,
		BulletSmoke,
		CannonBulletImpactEffect,
		ChickenBulletImpactEffect,
		Clouds,
		ExplosionParticles,
		ParticleGenerators,
		Pigs,
		RewardBehaviourEffect,
		Sheeps,
		Waves
	}

	/// <summary>
	/// Raised with true when the game goes full screen and with false when it leaves it. On this
	/// platform the game always fills the screen, so nothing raises it here.
	/// </summary>
	public static event Action<bool> FullScreenChangedEvent;

	/// <summary>
	/// Particles of one explosion: the full count is the explosion generators' own default.
	/// </summary>
	private const int EXPLOSION_PARTICLES = 20;
	private const int EXPLOSION_PARTICLES_LOW_END = 8;

	/// <summary>
	/// Reward fountains (collected gold, beer and nectar) shown at the same time.
	/// </summary>
	private const int REWARD_EFFECTS = 30;
	private const int REWARD_EFFECTS_LOW_END = 10;

	/// <summary>
	/// Widths above one and a half times the height (3:2) count as widescreen.
	/// </summary>
	private const float WIDESCREEN_ASPECT = 1.5f;

	private static readonly Dictionary<Cameras, Camera> cameras = new Dictionary<Cameras, Camera>();
	private static readonly Dictionary<GameFeature, int> featureCounts = new Dictionary<GameFeature, int>();

	// Camera lookup

	public static Camera GetCamera(Cameras which)
	{
		Camera camera;
		if (!cameras.TryGetValue(which, out camera) || camera == null)
		{
			GameObject holder = GameObject.Find(GetCameraObjectName(which));
			camera = (holder != null) ? holder.GetComponent<Camera>() : null;
			cameras[which] = camera;
		}
		return camera;
	}

	public static void ClearCameras()
	{
		cameras.Clear();
	}

	private static string GetCameraObjectName(Cameras which)
	{
		switch (which)
		{
			case Cameras.List:
				return "CameraList";
			case Cameras.List2:
				return "CameraList2";
			case Cameras.ChatInput:
				return "ChatCameraInput";
			case Cameras.ChatOutput:
				return "ChatCameraOutput";
			case Cameras.Tutorial:
				return "Camera Tutorial";
			case Cameras.Gui:
			default:
				return "CameraGUI";
		}
	}

	// List cameras

	public static void AdjustListCameraToDestination(Camera listCamera, UIScrollList list)
	{
		if (list == null)
			return;
		AdjustListCameraToDestination(listCamera, list.transform.position, ScaledArea(list.transform, list.viewableArea));
	}

	public static void AdjustListCameraToDestination(Camera listCamera, UIDraggableContent content)
	{
		if (content == null)
			return;
		AdjustListCameraToDestination(listCamera, content.transform.position, ScaledArea(content.transform, content.viewableArea));
	}

	/// <summary>
	/// center is the world centre of the destination and size its world width and height.
	/// </summary>
	public static void AdjustListCameraToDestination(Camera listCamera, Vector3 center, Vector3 size)
	{
		Camera guiCamera = GetCamera(Cameras.Gui);
		if (listCamera == null || guiCamera == null)
			return;

		Vector3 corner1 = guiCamera.WorldToScreenPoint(center - size * 0.5f);
		Vector3 corner2 = guiCamera.WorldToScreenPoint(center + size * 0.5f);
		FitListCamera(listCamera, guiCamera, Mathf.Min(corner1.x, corner2.x), Mathf.Max(corner1.x, corner2.x),
			Mathf.Min(corner1.y, corner2.y), Mathf.Max(corner1.y, corner2.y));
	}

	public static void AdjustListCameraToDestinationOnlyWidth(Camera listCamera, UIScrollList list)
	{
		if (list == null)
			return;
		AdjustListCameraToDestinationOnlyWidth(listCamera, list.transform.position, list.viewableArea.x * list.transform.lossyScale.x);
	}

	public static void AdjustListCameraToDestinationOnlyWidth(Camera listCamera, UITextField field)
	{
		if (field == null)
			return;
		AdjustListCameraToDestinationOnlyWidth(listCamera, field.transform.position + field.offset, field.width * field.transform.lossyScale.x);
	}

	private static void AdjustListCameraToDestinationOnlyWidth(Camera listCamera, Vector3 center, float width)
	{
		Camera guiCamera = GetCamera(Cameras.Gui);
		if (listCamera == null || guiCamera == null)
			return;

		Vector3 corner1 = guiCamera.WorldToScreenPoint(center - new Vector3(width * 0.5f, 0f, 0f));
		Vector3 corner2 = guiCamera.WorldToScreenPoint(center + new Vector3(width * 0.5f, 0f, 0f));
		FitListCamera(listCamera, guiCamera, Mathf.Min(corner1.x, corner2.x), Mathf.Max(corner1.x, corner2.x), 0f, Screen.height);
	}

	private static Vector3 ScaledArea(Transform holder, Vector2 area)
	{
		Vector3 scale = holder.lossyScale;
		return new Vector3(area.x * scale.x, area.y * scale.y, 0f);
	}

	/// <summary>
	/// Gives the list camera the viewport of the screen rectangle (in pixels, clipped to the
	/// screen) and the size and position that show that rectangle's world area at the GUI camera's
	/// scale. A rectangle wholly off the screen leaves the camera as it is.
	/// </summary>
	private static void FitListCamera(Camera listCamera, Camera guiCamera, float left, float right, float bottom, float top)
	{
		float screenWidth = Screen.width;
		float screenHeight = Screen.height;
		if (screenWidth <= 0f || screenHeight <= 0f)
			return;

		left = Mathf.Clamp(left, 0f, screenWidth);
		right = Mathf.Clamp(right, 0f, screenWidth);
		bottom = Mathf.Clamp(bottom, 0f, screenHeight);
		top = Mathf.Clamp(top, 0f, screenHeight);
		if (right <= left || top <= bottom)
			return;

		listCamera.rect = new Rect(left / screenWidth, bottom / screenHeight, (right - left) / screenWidth, (top - bottom) / screenHeight);
		listCamera.orthographicSize = guiCamera.orthographicSize * (top - bottom) / screenHeight;

		Vector3 center = guiCamera.ScreenToWorldPoint(new Vector3((left + right) * 0.5f, (bottom + top) * 0.5f, 0f));
		listCamera.transform.position = new Vector3(center.x, center.y, listCamera.transform.position.z);
	}

	// Platform and screen

	public static bool IsMobile()
	{
		return Application.platform == RuntimePlatform.Android;
	}

	/// <summary>
	/// Apple's tablet: an Android build never runs on one.
	/// </summary>
	public static bool IsIPad()
	{
		return false;
	}

	/// <summary>
	/// Apple's double-density display, whose sizes come in points rather than pixels: on this
	/// platform sizes come in pixels.
	/// </summary>
	public static bool IsRetinaDisplay()
	{
		return false;
	}

	public static bool IsWidescreen()
	{
		if (Screen.height <= 0)
			return false;
		return (float)Screen.width / Screen.height > WIDESCREEN_ASPECT;
	}

	/// <summary>
	/// Every device of the platform this build is made for runs the game; the build keeps no list
	/// of unsupported models.
	/// </summary>
	public static bool IsCurrentDeviceSupported()
	{
		return IsMobile();
	}

	/// <summary>
	/// Packing sprites into runtime atlases saves draw calls, which counts on mobile graphics chips.
	/// </summary>
	public static bool ShouldUseRuntimeAtlas()
	{
		return IsMobile();
	}

	public static bool ShouldUseSimpleTerrain()
	{
		return IsLowEndDevice();
	}

	public static void OpenUrl(string url)
	{
		Application.OpenURL(url);
	}

	// Features

	private static bool IsLowEndDevice()
	{
		return Environment.ProcessorCount <= 1;
	}

	public static int FeatureMaxCount(GameFeature feature)
	{
		bool lowEnd = IsLowEndDevice();
		switch (feature)
		{
			case GameFeature.ExplosionParticles:
				return lowEnd ? EXPLOSION_PARTICLES_LOW_END : EXPLOSION_PARTICLES;
			case GameFeature.RewardBehaviourEffect:
				return lowEnd ? REWARD_EFFECTS_LOW_END : REWARD_EFFECTS;
			default:
				return lowEnd ? 0 : int.MaxValue;
		}
	}

	public static bool IsFeatureEnabled(GameFeature feature)
	{
		return FeatureMaxCount(feature) > 0;
	}

	public static bool IsFeatureInstanceAvailable(GameFeature feature)
	{
		return GetFeatureCount(feature) < FeatureMaxCount(feature);
	}

	/// <summary>
	/// delta is +1 when an instance of the feature starts and -1 when it ends; the count never
	/// goes below zero.
	/// </summary>
	public static void ChangeFeatureCount(GameFeature feature, int delta)
	{
		featureCounts[feature] = Mathf.Max(0, GetFeatureCount(feature) + delta);
	}

	private static int GetFeatureCount(GameFeature feature)
	{
		int count;
		return featureCounts.TryGetValue(feature, out count) ? count : 0;
	}
}
