// Stand-in of the Unity engine (see README): TextAsset, a text file loaded by Resources.
using System.Text;

namespace UnityEngine
{
	/// <summary>The contents of a text or binary resource file.</summary>
	public class TextAsset : Object
	{
		private readonly byte[] m_Bytes;

		public TextAsset()
		{
			m_Bytes = new byte[0];
		}

		internal TextAsset(string a_Name, byte[] a_Bytes)
		{
			name = a_Name;
			m_Bytes = a_Bytes;
		}

		/// <summary>The file decoded as UTF-8 (a byte-order mark is dropped).</summary>
		public string text
		{
			get
			{
				string s = Encoding.UTF8.GetString(m_Bytes);
				return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
			}
		}

		public byte[] bytes
		{
			get { return m_Bytes; }
		}

		public override string ToString()
		{
			return text;
		}
	}
}
