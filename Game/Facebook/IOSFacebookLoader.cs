using UnityEngine;

namespace Facebook
{
	/// <summary>
	/// 	FacebookLoader that instantiates a component like Facebook class.
	/// </summary>
	public class IOSFacebookLoader : CompiledFacebookLoader
	{
		public IOSFacebookLoader()
		{
			#if UNITY_EDITOR
			FB.FBLogger.Info(typeof(CompiledFacebookLoader).ToString() + " invoked");
			#endif
		}

		protected override IFacebook fb
		{
			get
			{
				return FBComponentFactory.GetComponent<IOSFacebook>();
			}
		}
	}
}
