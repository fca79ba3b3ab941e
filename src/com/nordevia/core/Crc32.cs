using System.Security.Cryptography;

namespace com.nordevia.core
{
	/// <summary>
	/// CRC-32 (the IEEE polynomial used by zip) as a hash algorithm; the 4-byte hash is the CRC
	/// value in big-endian order.
	/// </summary>
	public class Crc32 : HashAlgorithm
	{
		private const uint s_Polynomial = 0xEDB88320;
		private static readonly uint[] s_Table = CreateTable();

		private uint m_Crc;

		public Crc32()
		{
			HashSizeValue = 32;
			Initialize();
		}

		public override void Initialize()
		{
			m_Crc = 0xFFFFFFFF;
		}

		protected override void HashCore(byte[] a_Array, int a_Start, int a_Size)
		{
			uint crc = m_Crc;
			for (int i = a_Start; i < a_Start + a_Size; ++i)
			{
				crc = s_Table[(crc ^ a_Array[i]) & 0xFF] ^ (crc >> 8);
			}
			m_Crc = crc;
		}

		protected override byte[] HashFinal()
		{
			uint crc = ~m_Crc;
			return new byte[] { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc };
		}

		private static uint[] CreateTable()
		{
			uint[] table = new uint[256];
			for (uint i = 0; i < 256; ++i)
			{
				uint value = i;
				for (int bit = 0; bit < 8; ++bit)
				{
					value = (value & 1) != 0 ? (value >> 1) ^ s_Polynomial : value >> 1;
				}
				table[i] = value;
			}
			return table;
		}
	}
}
