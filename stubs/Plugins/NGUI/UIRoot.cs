// Replaces NGUI 2.x (with the game maker's additions): a small stand-in written from its callers in src.
using UnityEngine;

/// <summary>
/// Root of a UI: NGUI sizes the UI to m_ManualHeight virtual pixels high. The game maker's addition keeps it at
/// least m_MinimumWidth wide: on a narrower screen the whole UI is scaled down by manualHeightMinimumWidthScale.
/// </summary>
public class UIRoot : MonoBehaviour
{
	[SerializeField] private int m_ManualHeight = 720;
	/// <summary>Least width of the UI in virtual pixels; 0 for none.</summary>
	[SerializeField] private int m_MinimumWidth;

	/// <summary>1, or less than 1 when the screen's virtual width is below m_MinimumWidth.</summary>
	public float manualHeightMinimumWidthScale
	{
		get
		{
			if (m_MinimumWidth <= 0 || Screen.height <= 0)
			{
				return 1f;
			}
			float width = (float)Screen.width * m_ManualHeight / Screen.height;
			return Mathf.Min(1f, width / m_MinimumWidth);
		}
	}
}
