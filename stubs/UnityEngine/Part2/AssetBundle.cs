// Stand-in of the Unity engine (see README): asset bundles made from bytes, holding their main asset.
namespace UnityEngine
{
	/// <summary>A loaded bundle and its main asset.</summary>
	public class AssetBundle : Object
	{
		private Object m_MainAsset;

		private AssetBundle(Object a_MainAsset)
		{
			m_MainAsset = a_MainAsset;
		}

		public Object mainAsset
		{
			get { return m_MainAsset; }
		}

		/// <summary>Starts making a bundle from the bytes; the request is done at once. Bytes that are not a
		/// bundle give a request whose assetBundle is null, as in Unity.</summary>
		public static AssetBundleCreateRequest CreateFromMemory(byte[] a_Binary)
		{
			return new AssetBundleCreateRequest(null);
		}

		/// <summary>Frees the bundle; with true its loaded assets are destroyed too.</summary>
		public void Unload(bool a_UnloadAllLoadedObjects)
		{
			if (a_UnloadAllLoadedObjects && m_MainAsset != null)
			{
				DestroyImmediate(m_MainAsset);
			}
			m_MainAsset = null;
		}
	}

	/// <summary>The pending creation of a bundle; yield it to wait.</summary>
	public class AssetBundleCreateRequest : AsyncOperation
	{
		private AssetBundle m_AssetBundle;

		internal AssetBundleCreateRequest(AssetBundle a_AssetBundle)
		{
			m_AssetBundle = a_AssetBundle;
			SetDone();
		}

		public AssetBundle assetBundle
		{
			get { return m_AssetBundle; }
		}
	}
}
