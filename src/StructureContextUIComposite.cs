/*
 * Pairs a top and a bottom StructureContextUI for one structure and shows only one, switching to
 * the top one when the bottom one's lower edge drops to the threshold or below. Every setter is
 * forwarded to both children so either can be shown at any moment. Show reparents this object
 * under the panel, initialises both children, resets its transform and, on the first call only,
 * measures the bottom widget's height. Update checks whether the active child's local Y changed
 * and, if so, recomputes which child should be visible.
 */
using UnityEngine;

public class StructureContextUIComposite : MonoBehaviour, IContextUI, IStructureContextUI
{
	[SerializeField]
	private StructureContextUI m_TopContextUI;

	[SerializeField]
	private StructureContextUI m_BottomContextUI;

	[SerializeField] 
	private float m_Threshold;

	private GameObject m_GameObject;
	public GameObject CachedGameObject {get {return m_GameObject;}}

	private Transform m_Transform;
	private Transform CachedTransform {get {return m_Transform;}}
	
	private float m_BottomLocalPositionOffset;
	private bool  m_OffsetCalculated;

	private bool m_ShowBottom = true;
	/// <summary>
	/// Starts at infinity so the first ContextUIMoved call reports a move and visibility is
	/// evaluated at once.
	/// </summary>
	private float m_ActiveContextLocalY = float.PositiveInfinity;

	void Awake()
	{
		m_GameObject = gameObject;
		m_Transform = transform;
	}

	public void SetLevelLabelColor(Color a_Color)
	{
		m_TopContextUI.SetLevelLabelColor(a_Color);
		m_BottomContextUI.SetLevelLabelColor(a_Color);
	}

	public void Show(UIPanel a_Panel, Structure a_Target, BaseEditorHudScreen.EBaseMode a_BaseMode)
	{
		CachedTransform.parent = a_Panel.cachedTransform;
		CachedGameObject.SetActive(true);

		// Children get false as the third Init argument, whereas StructureContextUI.Show passes
		// true.
		m_TopContextUI.Init(a_Panel, a_Target, false);
		m_BottomContextUI.Init(a_Panel, a_Target, false);
		m_TopContextUI.SetBaseMode(a_BaseMode);
		m_BottomContextUI.SetBaseMode(a_BaseMode);
		ResetTransform();
		ShowContextUI();

		// Measured once on the first Show; the negated height lowers the bottom child's Y by its
		// own height for the threshold test.
		if(!m_OffsetCalculated)
		{
			m_OffsetCalculated = true;
			Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(CachedTransform.parent, m_BottomContextUI.CachedTransform);
			m_BottomLocalPositionOffset = -bounds.size.y;
		}
	}

	public void ResetLevelLabelStyle()
	{
		m_TopContextUI.ResetLevelLabelStyle();
		m_BottomContextUI.ResetLevelLabelStyle();
	}

	public void SetLabels(int a_Level, int a_Stat1 = 0, int a_Stat2 = 0, bool a_NumberFormat = false)
	{
		m_TopContextUI.SetLabels(a_Level, a_Stat1, a_Stat2, a_NumberFormat);
		m_BottomContextUI.SetLabels(a_Level, a_Stat1, a_Stat2, a_NumberFormat);
	}

	public void SetCountDownSeconds(float a_CountDownSeconds)
	{
		m_TopContextUI.SetCountDownSeconds(a_CountDownSeconds);
		m_BottomContextUI.SetCountDownSeconds(a_CountDownSeconds);
	}

	public void SetUnitStatsAndRarity(string a_AttackBonus, string a_DefenseBonus, string a_AbilityIcon)
	{
		m_TopContextUI.SetUnitStatsAndRarity(a_AttackBonus, a_DefenseBonus, a_AbilityIcon);
		m_BottomContextUI.SetUnitStatsAndRarity(a_AttackBonus, a_DefenseBonus, a_AbilityIcon);
	}

	public void Show()
	{
		CachedGameObject.SetActive(true);
		ShowContextUI();
	}

	void ShowContextUI()
	{
		if (m_ShowBottom)
		{
			m_TopContextUI.Hide();
			m_BottomContextUI.Show();
		}
		else {
			m_BottomContextUI.Hide();
			m_TopContextUI.Show();
		}
	}

	public void Hide()
	{
		CachedGameObject.SetActive(false);
		m_TopContextUI.Hide();
		m_BottomContextUI.Hide();
	}

	bool ContextUIMoved()
	{
		// Only the active child's Y is tracked, so after a switch the other child's Y is compared
		// and counts as a move on the next frame.
		ContextUI contextUI = m_ShowBottom ? m_BottomContextUI : m_TopContextUI;
		float localPositionY = contextUI.CachedTransform.localPosition.y;
		if (m_ActiveContextLocalY != localPositionY)
		{
			m_ActiveContextLocalY = localPositionY;
			return true;
		}
		return false;
	}

	bool ShouldShowBottomContextUI()
	{
		// E.g. bottom child at y 40 with height 30 gives 40 - 30 = 10, which with m_Threshold 0
		// keeps it shown; at y 20 the result is -10 and the top child takes over.
		return m_BottomContextUI.CachedTransform.localPosition.y + m_BottomLocalPositionOffset > m_Threshold;
	}

	void Update()
	{
		UpdateCompositesVisibility();
	}

	void UpdateCompositesVisibility()
	{
		if (ContextUIMoved())
		{
			// While the top child is active, the bottom child's position is updated first so the
			// threshold test uses a current Y.
			if (!m_ShowBottom) m_BottomContextUI.UpdatePosition();
			bool showBottom = ShouldShowBottomContextUI();

			if (showBottom != m_ShowBottom)
			{
				m_ShowBottom = showBottom;
				ShowContextUI();
			}
		}
	}

	void ResetTransform()
	{
		CachedTransform.localPosition = Vector3.zero;
		CachedTransform.localRotation = Quaternion.identity;
		CachedTransform.localScale = Vector3.one;
	}
}
