/*
 * Draws a row of page dots with one marker over the current page. Setting PagesCount destroys the
 * old sprites and builds a row of begin, middle and end sprites centred on this object. Setting
 * ActivePage moves the marker, which Awake creates once, onto the matching dot's world-space
 * centre. With fewer than two pages no row is built and a refresh hides the marker.
 */
using System.Collections.Generic;
using UnityEngine;

public class PageIndicator : MonoBehaviour
{
	/// <summary>
	/// Gap in local units that CreateSprites puts between neighbouring sprites.
	/// </summary>
	private const float m_SpaceBetween = 16f;

	[SerializeField]
	private UISprite m_BeginSpritePrefab;

	[SerializeField]
	private UISprite m_EndSpritePrefab;

	[SerializeField]
	private UISprite m_MiddleSpritePrefab;

	[SerializeField]
	private UISprite m_IndicatorSpritePrefab;

	private List<UISprite> m_Sprites = new List<UISprite>();

	private UISprite m_Indicator;

	private int m_PagesCount;

	private int m_ActivePage;

	public int PagesCount
	{
		get
		{
			return m_PagesCount;
		}
		set
		{
			if (m_PagesCount != value)
			{
				foreach (UISprite sprite in m_Sprites)
				{
					Object.Destroy(sprite.gameObject);
				}
				m_Sprites.Clear();
				m_PagesCount = value;
				if (value > 1)
				{
					CreateSprites(m_PagesCount);
				}
				// Clamps the active page into range, never below 0; with 0 pages this passes 0, which the setter
				// accepts because the range check needs a positive count.
				ActivePage = Mathf.Max(0, Mathf.Min(ActivePage, m_PagesCount - 1));
			}
		}
	}

	public int ActivePage
	{
		get
		{
			return m_ActivePage;
		}
		set
		{
			// An out-of-range page is logged and ignored, so the previous page and marker position
			// stay in place.
			if (m_PagesCount > 0 && (value >= m_PagesCount || value < 0))
			{
				Debug.LogError(string.Format("PageIndicator.ActivePage.set: Tried to set an invalid active page (tried {0}, max is {1})", value, m_PagesCount - 1));
			}
			else
			{
				m_ActivePage = value;
				RefreshIndicatorState();
			}
		}
	}

	private void Awake()
	{
		m_Indicator = InstantiateSprite(m_IndicatorSpritePrefab, 0f);
	}

	private void OnEnable()
	{
		RefreshIndicatorState();
	}

	public void HideIndicator()
	{
		m_Indicator.gameObject.SetActive(false);
	}

	/// <summary>
	/// Places the sprites left to right at a running offset, then shifts all of them left by half
	/// the total width. For example, with 3 pages and every sprite 10 wide, the centres are 5, 31
	/// and 57 and the total width is 62. After the shift they sit at -26, 0 and 26.
	/// </summary>
	private void CreateSprites(int a_Amount)
	{
		if (a_Amount < 2)
		{
			Debug.LogWarning("PageIndicator.CreateSprites(): No sprites should be created with less than 2 pages");
			return;
		}
		UISprite beginSprite = InstantiateSprite(m_BeginSpritePrefab, 0f);
		m_Sprites.Add(beginSprite);
		float offsetX = beginSprite.cachedTransform.localScale.x + m_SpaceBetween;
		int middleCount = a_Amount - 2;
		for (int i = 0; i < middleCount; i++)
		{
			UISprite middleSprite = InstantiateSprite(m_MiddleSpritePrefab, offsetX);
			offsetX += middleSprite.cachedTransform.localScale.x + m_SpaceBetween;
			m_Sprites.Add(middleSprite);
		}
		UISprite endSprite = InstantiateSprite(m_EndSpritePrefab, offsetX);
		m_Sprites.Add(endSprite);
		offsetX += endSprite.cachedTransform.localScale.x;
		foreach (UISprite sprite in m_Sprites)
		{
			sprite.cachedTransform.localPosition = new Vector3(sprite.cachedTransform.localPosition.x - offsetX * 0.5f, 0f, 0f);
		}
	}

	private UISprite InstantiateSprite(UISprite a_SpritePrefab, float a_OffsetX)
	{
		UISprite sprite = (UISprite)Object.Instantiate(a_SpritePrefab);
		Vector3 localScale = a_SpritePrefab.cachedTransform.localScale;
		Transform cachedTransform = sprite.cachedTransform;
		cachedTransform.parent = base.transform;
		cachedTransform.localScale = localScale;
		// Adding half the width makes a_OffsetX mark the sprite's left edge rather than its
		// centre.
		cachedTransform.localPosition = new Vector3(a_OffsetX + cachedTransform.localScale.x * 0.5f, 0f, 0f);
		return sprite;
	}

	private Vector3 CenterOfSprite(UISprite a_Sprite)
	{
		// Absolute widget bounds give a world position, which matches the transform.position
		// assignment in RefreshIndicatorState.
		return NGUIMath.CalculateAbsoluteWidgetBounds(a_Sprite.cachedTransform).center;
	}

	private void RefreshIndicatorState()
	{
		bool hasSeveralPages = m_PagesCount > 1;
		// Does nothing until Awake has created the marker. With several pages a refresh shows the
		// marker again even after HideIndicator hid it.
		if (m_Indicator != null)
		{
			m_Indicator.gameObject.SetActive(hasSeveralPages);
			if (hasSeveralPages)
			{
				m_Indicator.cachedTransform.position = CenterOfSprite(m_Sprites[m_ActivePage]);
			}
		}
	}
}
