/// <summary>
/// A width by height array of tiles, indexed [x, y].
/// </summary>
public class Grid<T>
{
	private readonly int m_Width;
	private readonly int m_Height;
	private readonly T[,] m_Tiles;

	public int Width
	{
		get { return m_Width; }
	}

	public int Height
	{
		get { return m_Height; }
	}

	public T[,] Tiles
	{
		get { return m_Tiles; }
	}

	public Grid(int a_Width, int a_Height)
	{
		m_Width = a_Width;
		m_Height = a_Height;
		m_Tiles = new T[a_Width, a_Height];
	}
}
