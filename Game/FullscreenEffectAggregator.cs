/*
 * Holds inspector settings for an aggregated fullscreen pass: camera, layer, render-texture
 * quality, format, clear colour; Validate has no body.
 */
using UnityEngine;

public class FullscreenEffectAggregator : MonoBehaviour
{
	private Camera m_camera;
	
	public Camera SourceCamera;
	public LayerMask AggregatedLayer;
	public int RenderTextureQualityLevel = 1;
	public RenderTextureFormat RenderTextureFormat;
	public Color BufferClearColor;
	public bool IsClearingBackground = false;
	
	public void Validate()
	{
	}
}
