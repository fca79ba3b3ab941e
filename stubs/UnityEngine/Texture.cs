// Stand-in of the Unity engine (see README): Texture and Texture2D, plain data holders (nothing is drawn).
namespace UnityEngine
{
	/// <summary>Base of textures: a size and sampling settings.</summary>
	public partial class Texture : Object
	{
		private int m_Width;
		private int m_Height;

		public virtual int width
		{
			get { return m_Width; }
			set { m_Width = value; }
		}

		public virtual int height
		{
			get { return m_Height; }
			set { m_Height = value; }
		}
	}

	/// <summary>A 2D texture: a size and the bytes it was made from (images are not decoded beyond their size).</summary>
	public partial class Texture2D : Texture
	{
		internal byte[] m_Data;

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		/// <summary>A texture for an image file's bytes: PNG files give their size, anything else 8x8.</summary>
		internal static Texture2D FromBytes(string a_Name, byte[] a_Bytes)
		{
			Texture2D texture = new Texture2D(8, 8);
			texture.name = a_Name;
			texture.ReadImage(a_Bytes);
			return texture;
		}

		/// <summary>Keeps the bytes and reads a PNG's width and height from its header.</summary>
		internal bool ReadImage(byte[] data)
		{
			m_Data = data;
			if (data != null && data.Length >= 24 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
				height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
				return true;
			}
			return false;
		}

		/// <summary>Nothing is rendered, so there are no pixels to read.</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
		}

		public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
		{
		}
	}
}
