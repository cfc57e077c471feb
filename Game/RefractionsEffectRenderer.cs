/*
 * Only holds refraction settings as fields; it has no methods, so it has no behaviour of its own.
 */
using UnityEngine;

public class RefractionsEffectRenderer : MonoBehaviour
{
	private Texture m_sourceRefractionsTexture;
	private Material m_material;
	public GameObject AggregatorGameObject;
	public float RefractionScale;
	
}
