// Stand-in of the Unity engine (see README): lights and lightmap settings as data; nothing is lit.
namespace UnityEngine
{
	/// <summary>The kinds of light.</summary>
	public enum LightType
	{
		Spot = 0,
		Directional = 1,
		Point = 2,
		Area = 3
	}

	/// <summary>How lightmaps are used.</summary>
	public enum LightmapsMode
	{
		Single = 0,
		Dual = 1,
		Directional = 2,
		NonDirectional = 0
	}

	/// <summary>A light's kind and colour.</summary>
	public class Light : Behaviour
	{
		[SerializeField] private LightType m_Type = LightType.Point;
		[SerializeField] private Color m_Color = new Color(1f, 1f, 1f, 1f);

		public LightType type
		{
			get { return m_Type; }
			set { m_Type = value; }
		}

		public Color color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}
	}

	/// <summary>Baked light probes of a scene (an asset).</summary>
	public class LightProbes : Object
	{
	}

	/// <summary>One lightmap: its far (and near) texture.</summary>
	public class LightmapData
	{
		public Texture2D lightmapFar;
	}

	/// <summary>The scene's lightmaps, their mode and light probes.</summary>
	public static class LightmapSettings
	{
		public static LightmapData[] lightmaps = new LightmapData[0];
		public static LightmapsMode lightmapsMode;
		public static LightProbes lightProbes;
	}
}
