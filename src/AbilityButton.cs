/*
 * Controls how one HUD ability button looks, using NGUI sprites on its child objects. Awake caches
 * the sprite components. Init then maps an ability id to an icon, a highlight sprite and a type
 * (rockets, laser or MOAB), and shows the unselected look. Charge and Discharge take a fill
 * fraction that sets the border and overlay fills and the marker rotation. The first Discharge
 * after a Charge switches to the shield look, and m_Shielded tracks that change. The other public
 * methods each choose which children are active and tint the sprites from the per-type entries in
 * Colors.
 */
using UnityEngine;
using System.Collections.Generic;

public class AbilityButton : MonoBehaviour {
	
	/// <summary>
	/// Child objects that the state methods switch on and off; they are set in the inspector, and
	/// Awake reads sprite components from several of them.
	/// </summary>
	[SerializeField] GameObject m_Icon = null;
	[SerializeField] GameObject m_Highlight = null;
	[SerializeField] GameObject m_Background = null;
	[SerializeField] GameObject m_Border = null;
	[SerializeField] GameObject m_Marker = null;
	[SerializeField] GameObject m_ShieldIcon = null;
	[SerializeField] GameObject m_Overlay = null;
		
	/// <summary>
	/// Tint table; it is serialized, so the inspector can override the defaults given in the Colors
	/// class.
	/// </summary>
	[SerializeField] Colors m_Colors = null;
	
	/// <summary>
	/// The fill sprite is used by Shielded and AbilityUnavailable; the selected-glow sprite is used
	/// by AbilityUnselected.
	/// </summary>
	[SerializeField] string m_IconName_Overlay = "hud_button_fill02";
	[SerializeField] string m_IconName_OverlaySelected = "hud_button_selectedGlow02";

	/// <summary>
	/// One sprite-name table per ability type; Init picks from them by the id's type and rarity
	/// suffix.
	/// </summary>
	[SerializeField] RocketsStrings m_RocketsStrings = null;
	[SerializeField] LaserStrings m_LaserStrings = null;
	[SerializeField] MOABStrings m_MOABStrings = null;

    /// <summary>
    /// Passed to AudioController.PlayMusic when AbilityDepleted runs.
    /// </summary>
    [SerializeField] string m_ShieldDepletedSound = "abilityShieldPlayerEnd01";

	/// <summary>
	/// Cached in Awake; overlay and border are UIFilledSprite so their fillAmount can show charge
	/// progress.
	/// </summary>
	UISprite m_IconSprite = null;
	UISprite m_HighlightSprite = null;
	UIFilledSprite m_OverlaySprite = null;
	UIFilledSprite m_BorderSprite = null;
	UISprite m_MarkerSprite = null;
	
	/// <summary>
	/// Stays Rockets until Init matches an id; AbilityUnavailable and AbilityUnselected pick their
	/// tints by this value.
	/// </summary>
	EAbilityType m_AbilityType = EAbilityType.Rockets;
	
	/// <summary>
	/// Set by Discharge and cleared by Charge, so the shield look is applied once per switch rather
	/// than on every Discharge call.
	/// </summary>
	bool m_Shielded = false;
	
	static Dictionary<string, int> IconRarity; 
	
	#region Actions
	
	/// <summary>
	/// Init and every state method write through these cached components, so they rely on Awake
	/// having run first.
	/// </summary>
	void Awake()
	{
		m_IconSprite = m_Icon.GetComponent<UISprite>();
		m_HighlightSprite = m_Highlight.GetComponent<UISprite>();
		m_OverlaySprite = m_Overlay.GetComponent<UIFilledSprite>();
		m_BorderSprite = m_Border.GetComponent<UIFilledSprite>();
		m_MarkerSprite = m_Marker.GetComponent<UISprite>();
	}
	
	/// <summary>
	/// The ids follow "ability_&lt;Type&gt;0N", where N from 1 to 4 picks the rarity icon and the
	/// highlight is shared per type. For example, "ability_Laser03" gives m_Laser_IconName_Rarity03
	/// and the Laser type. An id with no matching case leaves the sprites and type as they were,
	/// but AbilityRecharged still runs.
	/// </summary>
	public void Init(string a_Ability)
	{
		switch(a_Ability)
		{
			case "ability_Rockets01":
			{
				m_IconSprite.spriteName = m_RocketsStrings.m_Rockets_IconName_Rarity01;
				m_HighlightSprite.spriteName = m_RocketsStrings.m_Rockets_IconName_Highlight;
				m_AbilityType = EAbilityType.Rockets;
			}
			break;
			case "ability_Rockets02":
			{
				m_IconSprite.spriteName = m_RocketsStrings.m_Rockets_IconName_Rarity02;
				m_HighlightSprite.spriteName = m_RocketsStrings.m_Rockets_IconName_Highlight;
				m_AbilityType = EAbilityType.Rockets;
			}
			break;
			case "ability_Rockets03":
			{
				m_IconSprite.spriteName = m_RocketsStrings.m_Rockets_IconName_Rarity03;
				m_HighlightSprite.spriteName = m_RocketsStrings.m_Rockets_IconName_Highlight;
				m_AbilityType = EAbilityType.Rockets;
			}
			break;
			case "ability_Rockets04":
			{
				m_IconSprite.spriteName = m_RocketsStrings.m_Rockets_IconName_Rarity04;
				m_HighlightSprite.spriteName = m_RocketsStrings.m_Rockets_IconName_Highlight;
				m_AbilityType = EAbilityType.Rockets;
			}
			break;
			case "ability_Laser01":
			{
				m_IconSprite.spriteName = m_LaserStrings.m_Laser_IconName_Rarity01;
				m_HighlightSprite.spriteName = m_LaserStrings.m_Laser_IconName_Highlight;
				m_AbilityType = EAbilityType.Laser;
			}
			break;
			case "ability_Laser02":
			{
				m_IconSprite.spriteName = m_LaserStrings.m_Laser_IconName_Rarity02;
				m_HighlightSprite.spriteName = m_LaserStrings.m_Laser_IconName_Highlight;
				m_AbilityType = EAbilityType.Laser;
			}
			break;
			case "ability_Laser03":
			{
				m_IconSprite.spriteName = m_LaserStrings.m_Laser_IconName_Rarity03;
				m_HighlightSprite.spriteName = m_LaserStrings.m_Laser_IconName_Highlight;
				m_AbilityType = EAbilityType.Laser;
			}
			break;
			case "ability_Laser04":
			{
				m_IconSprite.spriteName = m_LaserStrings.m_Laser_IconName_Rarity04;
				m_HighlightSprite.spriteName = m_LaserStrings.m_Laser_IconName_Highlight;
				m_AbilityType = EAbilityType.Laser;
			}
			break;
			case "ability_MOAB01":
			{
				m_IconSprite.spriteName = m_MOABStrings.m_MOAB_IconName_Rarity01;
				m_HighlightSprite.spriteName = m_MOABStrings.m_MOAB_IconName_Highlight;
				m_AbilityType = EAbilityType.MOAB;
			}
			break;
			case "ability_MOAB02":
			{
				m_IconSprite.spriteName = m_MOABStrings.m_MOAB_IconName_Rarity02;
				m_HighlightSprite.spriteName = m_MOABStrings.m_MOAB_IconName_Highlight;
				m_AbilityType = EAbilityType.MOAB;
			}
			break;
			case "ability_MOAB03":
			{
				m_IconSprite.spriteName = m_MOABStrings.m_MOAB_IconName_Rarity03;
				m_HighlightSprite.spriteName = m_MOABStrings.m_MOAB_IconName_Highlight;
				m_AbilityType = EAbilityType.MOAB;
			}
			break;
			case "ability_MOAB04":
			{
				m_IconSprite.spriteName = m_MOABStrings.m_MOAB_IconName_Rarity04;
				m_HighlightSprite.spriteName = m_MOABStrings.m_MOAB_IconName_Highlight;
				m_AbilityType = EAbilityType.MOAB;
			}
			break;
		}
		// A freshly initialised button starts in the same look as a recharged one.
		AbilityRecharged();
	}
	
	/// <summary>
	/// The border fills with the charge, and the overlay covers the rest. For example, 0.25 gives a
	/// border fill of 0.25, an overlay fill of 0.75 and a marker at 270 degrees.
	/// </summary>
	public void Charge(float a_Charge)
	{
		if(m_Shielded)
		{
			// Charge changes no colours or active objects; clearing the flag only makes the next
			// Discharge reapply the shield look.
			m_Shielded = false;
		}
		
		m_BorderSprite.fillAmount = a_Charge;
		m_OverlaySprite.fillAmount = 1.0f - a_Charge;
		
		// The marker turns about Z by the uncharged share: 1.0 gives 0 degrees, 0.5 gives 180 and
		// 0.0 gives 360.
		m_Marker.transform.localEulerAngles = new Vector3(0, 0, 360 * (1.0f - a_Charge));
	}
	
	/// <summary>
	/// Border and overlay get the same fraction, and Shielded has set the overlay to invert. For
	/// example, 0.6 gives both fills 0.6 and a marker at 144 degrees.
	/// </summary>
	public void Discharge(float a_Charge)
	{
		if(!m_Shielded)
		{
			// Shielded runs before the flag is set, and only on the switch from not shielded.
			Shielded();
			m_Shielded = true;
		}
		
		m_BorderSprite.fillAmount = a_Charge;
		m_OverlaySprite.fillAmount = a_Charge;
		
		m_Marker.transform.localEulerAngles = new Vector3(0, 0, 360 * (1.0f - a_Charge));
	}
	
	/// <summary>
	/// Uses the same layout as AbilityUnavailable but shows the shield icon, uses the shield tints
	/// and inverts the overlay fill.
	/// </summary>
	void Shielded()
	{
		m_Highlight.SetActive(false);
		m_Background.SetActive(true);
		m_Border.SetActive(true);
		m_Marker.SetActive(true);
		m_ShieldIcon.SetActive(true);
		m_Overlay.SetActive(true);
	
		m_OverlaySprite.spriteName = m_IconName_Overlay;
		m_OverlaySprite.color = m_Colors.m_ShieldOverlayColor;
		m_OverlaySprite.invert = true;
		m_BorderSprite.color = m_Colors.m_ShieldColor;
		m_MarkerSprite.color = m_Colors.m_ShieldColor;	
	}
	
	public void AbilityRecharged()
	{
		// The recharged look is the unselected look.
		AbilityUnselected();
	}
	
	/// <summary>
	/// Shows the border, marker and fill overlay with type tints; it leaves fillAmount alone, so
	/// the last Charge or Discharge value stays.
	/// </summary>
	public void AbilityUnavailable()
	{		
		m_Highlight.SetActive(false);
		m_Background.SetActive(true);
		m_Border.SetActive(true);
		m_Marker.SetActive(true);
		m_ShieldIcon.SetActive(false);
		m_Overlay.SetActive(true);
	
		m_OverlaySprite.spriteName = m_IconName_Overlay;
		m_OverlaySprite.color = m_Colors.m_OverlayColor;
		// Resets the invert that Shielded turns on.
		m_OverlaySprite.invert = false;
		switch(m_AbilityType)
		{
			case EAbilityType.Rockets:
			{
				m_BorderSprite.color = m_Colors.m_RocketsColor;	
				m_MarkerSprite.color = m_Colors.m_RocketsColor;	
			}
			break;
			case EAbilityType.Laser:
			{
				m_BorderSprite.color = m_Colors.m_LaserColor;	
				m_MarkerSprite.color = m_Colors.m_LaserColor;	
			}
			break;
			case EAbilityType.MOAB:
			{
				m_BorderSprite.color = m_Colors.m_MOABColor;	
				m_MarkerSprite.color = m_Colors.m_MOABColor;	
			}
			break;
		}
	}
	
	public void AbilityDepleted()
	{
        // The sound plays before the button switches to the unavailable look.
        AudioController.PlayMusic(m_ShieldDepletedSound);
		AbilityUnavailable();
	}
	
	/// <summary>
	/// Hides the border and marker, covers the whole button with the dark overlay and greys the
	/// icon. Only this method sets the icon colour; no other state method here restores it.
	/// </summary>
	public void AbilityDisabled()
	{
		m_Highlight.SetActive(false);
		m_Background.SetActive(true);
		m_Border.SetActive(false);
		m_Marker.SetActive(false);
		m_ShieldIcon.SetActive(false);
		m_Overlay.SetActive(true);
		
		m_OverlaySprite.fillAmount = 1.0f;
		m_OverlaySprite.color = m_Colors.m_OverlayDisabledColor;
		m_IconSprite.color = m_Colors.m_IconDisabledColor;
	}
	
	/// <summary>
	/// Shows only the highlight and icon; no sprite colours or fills change.
	/// </summary>
	public void AbilitySelected()
	{
		m_Highlight.SetActive(true);
		m_Background.SetActive(false);
		m_Border.SetActive(false);
		m_Marker.SetActive(false);
		m_ShieldIcon.SetActive(false);
		m_Overlay.SetActive(false);
	}
	
	/// <summary>
	/// Covers the whole button with the selected-glow sprite, tinted by type; with the default
	/// Colors this tint has alpha 0.5.
	/// </summary>
	public void AbilityUnselected()
	{
		m_Highlight.SetActive(false);
		m_Background.SetActive(true);
		m_Border.SetActive(false);
		m_Marker.SetActive(false);
		m_ShieldIcon.SetActive(false);
		m_Overlay.SetActive(true);
		
		m_OverlaySprite.fillAmount = 1.0f;
		m_OverlaySprite.spriteName = m_IconName_OverlaySelected;
		switch(m_AbilityType)
		{
			case EAbilityType.Rockets:
			{
				m_OverlaySprite.color = m_Colors.m_RocketsSelectedColor;	
			}
			break;
			case EAbilityType.Laser:
			{
				m_OverlaySprite.color = m_Colors.m_LaserSelectedColor;	
			}
			break;
			case EAbilityType.MOAB:
			{
				m_OverlaySprite.color = m_Colors.m_MOABSelectedColor;	
			}
			break;
		}
	}
	
	#endregion
	
	#region Privates
	
	/// <summary>
	/// RGBA defaults. Each selected tint has the same RGB as its type tint with alpha 0.5, and the
	/// shield pair follows the same pattern.
	/// </summary>
	[System.Serializable]private class Colors
	{
		public Color m_IconDisabledColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);
		public Color m_OverlayColor = new Color(0.0f, 0.0f, 0.0f, 0.5f);
		public Color m_OverlayDisabledColor = new Color(0.0f, 0.0f, 0.0f, 0.8f);
		public Color m_RocketsColor = new Color(1.0f, 0.1f, 0.0f, 1.0f);
		public Color m_RocketsSelectedColor = new Color(1.0f, 0.1f, 0.0f, 0.5f);
		public Color m_LaserColor = new Color(0.5f, 1.0f, 1.0f, 1.0f);
		public Color m_LaserSelectedColor = new Color(0.5f, 1.0f, 1.0f, 0.5f);
		public Color m_MOABColor = new Color(1.0f, 1.0f, 0.1f, 1.0f);
		public Color m_MOABSelectedColor = new Color(1.0f, 1.0f, 0.1f, 0.5f);
		public Color m_ShieldColor = new Color(1.0f, 0.5f, 0.1f, 1.0f);
		public Color m_ShieldOverlayColor = new Color(1.0f, 0.5f, 0.1f, 0.5f);
	}
	
	/// <summary>
	/// Rarity01 to Rarity04 match the 01 to 04 suffixes that Init accepts.
	/// </summary>
	[System.Serializable]private class RocketsStrings
	{		
		public string m_Rockets_IconName_Rarity01 = "hud_button_normal03";
		public string m_Rockets_IconName_Rarity02 = "hud_button_rare03";
		public string m_Rockets_IconName_Rarity03 = "hud_button_superRare03";
		public string m_Rockets_IconName_Rarity04 = "hud_button_premium03";
		public string m_Rockets_IconName_Highlight = "hud_button_ringGlow01";
	}
	
	[System.Serializable]private class LaserStrings
	{		
		public string m_Laser_IconName_Rarity01 = "hud_button_normal02";
		public string m_Laser_IconName_Rarity02 = "hud_button_rare02";
		public string m_Laser_IconName_Rarity03 = "hud_button_superRare02";
		public string m_Laser_IconName_Rarity04 = "hud_button_premium02";
		public string m_Laser_IconName_Highlight = "hud_button_ringGlow02";
	}
	
	[System.Serializable]private class MOABStrings
	{		
		public string m_MOAB_IconName_Rarity01 = "hud_button_normal01";
		public string m_MOAB_IconName_Rarity02 = "hud_button_rare01";
		public string m_MOAB_IconName_Rarity03 = "hud_button_superRare01";
		public string m_MOAB_IconName_Rarity04 = "hud_button_premium01";
		public string m_MOAB_IconName_Highlight = "hud_button_ringGlow03";
	}
	
	/// <summary>
	/// Chooses the tint branch in AbilityUnavailable and AbilityUnselected; each switch there has a
	/// case for all three values.
	/// </summary>
	private enum EAbilityType
	{
		Rockets,
		Laser,
		MOAB
	}
	
	#endregion
}
