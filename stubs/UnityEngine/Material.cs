// Stand-in of the Unity engine (see README): a material as data. It keeps its shader and its properties by name
// (colours, floats, textures with their offset and scale); nothing is drawn with it.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>A shader and the property values set on it, by property name.</summary>
	public class Material : Object
	{
		private Dictionary<string, object> m_Properties = new Dictionary<string, object>();

		public Shader shader;

		public Material(Shader a_Shader)
		{
			shader = a_Shader;
		}

		/// <summary>A copy of the source's shader and properties.</summary>
		public Material(Material a_Source)
		{
			shader = a_Source.shader;
			name = a_Source.name;
			CopyPropertiesFromMaterial(a_Source);
		}

		/// <summary>The "_Color" property.</summary>
		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		/// <summary>The "_MainTex" property.</summary>
		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public Vector2 mainTextureOffset
		{
			get { return GetTextureOffset("_MainTex"); }
			set { SetTextureOffset("_MainTex", value); }
		}

		/// <summary>True when the material holds a value of that name.</summary>
		public bool HasProperty(string a_Name)
		{
			return m_Properties.ContainsKey(a_Name);
		}

		public void SetColor(string a_Name, Color a_Value)
		{
			m_Properties[a_Name] = a_Value;
		}

		private Color GetColor(string a_Name)
		{
			return Get(a_Name, default(Color));
		}

		public void SetFloat(string a_Name, float a_Value)
		{
			m_Properties[a_Name] = a_Value;
		}

		public void SetTexture(string a_Name, Texture a_Value)
		{
			m_Properties[a_Name] = a_Value;
		}

		private Texture GetTexture(string a_Name)
		{
			return Get<Texture>(a_Name, null);
		}

		/// <summary>Offset and scale are kept under the texture's name with "_ST" appended, as shaders
		/// see them.</summary>
		public void SetTextureOffset(string a_Name, Vector2 a_Offset)
		{
			Vector4 st = Get(a_Name + "_ST", new Vector4(1f, 1f, 0f, 0f));
			m_Properties[a_Name + "_ST"] = new Vector4(st.x, st.y, a_Offset.x, a_Offset.y);
		}

		private Vector2 GetTextureOffset(string a_Name)
		{
			Vector4 st = Get(a_Name + "_ST", new Vector4(1f, 1f, 0f, 0f));
			return new Vector2(st.z, st.w);
		}

		public void SetTextureScale(string a_Name, Vector2 a_Scale)
		{
			Vector4 st = Get(a_Name + "_ST", new Vector4(1f, 1f, 0f, 0f));
			m_Properties[a_Name + "_ST"] = new Vector4(a_Scale.x, a_Scale.y, st.z, st.w);
		}

		/// <summary>Takes on every property value of the source (the shader stays).</summary>
		public void CopyPropertiesFromMaterial(Material a_Source)
		{
			foreach (KeyValuePair<string, object> pair in a_Source.m_Properties)
			{
				m_Properties[pair.Key] = pair.Value;
			}
		}

		/// <summary>Readies a pass for drawing; nothing is drawn here, so every pass is ready.</summary>
		public bool SetPass(int a_Pass)
		{
			return true;
		}

		private T Get<T>(string a_Name, T a_Default)
		{
			object value;
			return m_Properties.TryGetValue(a_Name, out value) && value is T ? (T)value : a_Default;
		}
	}
}
