// Stand-in of the Unity engine (see README): asset bundles made from bytes, holding their main asset. A bundle
// here is the stand-in's plainest form: the UTF-8 text of one prefab file (the format Resources reads), whose
// root object is the main asset.
using System.Text;
using System.Text.Json;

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

		/// <summary>Makes a bundle from the bytes of a prefab file; the request is done at once. Bytes that
		/// are not one give a request whose assetBundle is null, as Unity does for bytes that are not a
		/// bundle.</summary>
		public static AssetBundleCreateRequest CreateFromMemory(byte[] a_Binary)
		{
			AssetBundle bundle = null;
			try
			{
				bundle = new AssetBundle(PrefabReader.Read(Encoding.UTF8.GetString(a_Binary), "AssetBundle"));
			}
			catch (JsonException exception)
			{
				Debug.LogError("AssetBundle.CreateFromMemory: the data is not a bundle (" + exception.Message + ")");
			}
			return new AssetBundleCreateRequest(bundle);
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
