using UnityEngine;

public sealed class SpriteAnimator : VGPoolableObject
{
	[SerializeField]
	private bool m_Shared;
	[SerializeField]
	private bool m_Loop;
	[SerializeField]
	private int m_Columns = 4;
	[SerializeField]
	private int m_Rows = 4;
	[SerializeField]
	private float m_FramesPerSecond = 10;
	[SerializeField]
	private bool m_DeactivateAfterRun = true;

	private Material m_Material;
	private float m_FrameCounter;
	private int m_TotalFrames;
	private Vector2 m_TileSize;

	protected override void Awake()
	{
		base.Awake();
		// A non-shared material becomes a per-object copy, which OnDestroy releases.
		m_Material = m_Shared ? renderer.sharedMaterial : renderer.material;
		m_TotalFrames = m_Columns * m_Rows;
		// With the 4x4 default each tile is 0.25 x 0.25 of the texture.
		m_TileSize = new Vector2(1.0f / m_Columns, 1.0f / m_Rows);
		m_Material.SetTextureScale("_MainTex", m_TileSize);
	}

	private void Update()
	{
		// A non-looping run stops advancing once the counter reaches the total frame count.
		if (m_Loop || m_FrameCounter < m_TotalFrames)
		{
			int index = Mathf.FloorToInt(m_FrameCounter);
			int indexX = index % m_Columns;
			int indexY = index / m_Columns;
			// Rows are counted from the top, since UV origin is bottom-left: frame 5 of 4x4 gives
			// offset (0.25, 0.5).
			Vector2 uvOffset = new Vector2(indexX * m_TileSize.x, 1.0f - m_TileSize.y - indexY * m_TileSize.y);
			m_Material.SetTextureOffset("_MainTex", uvOffset);
			m_FrameCounter += Time.deltaTime * m_FramesPerSecond;
			if (m_Loop)
			{
				m_FrameCounter = m_FrameCounter % m_TotalFrames;
			}
			else
			{
				// Clamping to the last frame keeps the counter below the total, so a non-looping
				// sheet holds its last frame; a sheet that deactivates after its run may reach the
				// total.
				m_FrameCounter = Mathf.Min(m_FrameCounter, m_DeactivateAfterRun ? m_TotalFrames : m_TotalFrames - 1);
			}
		}
		else if (m_DeactivateAfterRun)
		{
			// Rewound so the sheet plays from its first frame when its pool hands it out again.
			m_FrameCounter = 0;
			Disable(true);
		}
	}

	private void OnDestroy()
	{
		if (!m_Shared)
		{
			Object.Destroy(m_Material);
		}
	}
}
