namespace VGMono.Math
{
	/// <summary>
	/// The number type of the maker's maths library, named by the PrimalityTest delegate; nothing
	/// in the game computes with it.
	/// </summary>
	public class BigInteger
	{
	}
}
