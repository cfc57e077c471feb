// Stand-in for the Facebook SDK for Unity: the types of its Facebook namespaces (delegates, HTTP method, loaders, access token).
using UnityEngine;

namespace Facebook
{
	public delegate void InitDelegate();

	public delegate void FacebookDelegate(FBResult result);

	public enum HttpMethod
	{
		GET,
		POST,
		DELETE
	}

	/// <summary>A platform's Facebook implementation.</summary>
	public interface IFacebook
	{
	}

	/// <summary>Loads a platform's Facebook implementation, given by the subclass.</summary>
	public abstract class CompiledFacebookLoader : MonoBehaviour
	{
		protected abstract IFacebook fb { get; }
	}

	/// <summary>The iOS implementation: nothing to do here.</summary>
	public class IOSFacebook : MonoBehaviour, IFacebook
	{
	}

	public static class FBComponentFactory
	{
		/// <summary>The component of that type on the SDK's game object, made if missing.</summary>
		public static T GetComponent<T>() where T : MonoBehaviour
		{
			GameObject go = GameObject.Find("UnityFacebookSDKPlugin");
			if (go == null)
			{
				go = new GameObject("UnityFacebookSDKPlugin");
				Object.DontDestroyOnLoad(go);
			}
			return go.GetComponent<T>() ?? go.AddComponent<T>();
		}
	}
}

namespace Facebook.Unity
{
	public class AccessToken
	{
		public string UserId { get; set; }
	}
}
