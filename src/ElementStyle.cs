using UnityEngine;

/// <summary>
/// Base of the label style presets (LS_*): each sets font, colour, scale and effect of its UILabel in
/// ApplyStyle. Also holds the status colours that screens give labels directly.
/// </summary>
public abstract class ElementStyle : MonoBehaviour
{
	/// <summary>Costs the player cannot pay (the red-orange of LS_Text_Unavailable_Red).</summary>
	public static readonly Color NotEnoughCreditsColor = new Color(1.0f, 0.29f, 0.13f, 1.0f);

	/// <summary>Stats as they will be after a fusion or evolution.</summary>
	public static readonly Color StatsFeedForwardColor = new Color(0.45f, 1.0f, 0.25f, 1.0f);

	public static readonly Color ChallengeRewardClaimedColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);

	/// <summary>The player's own row in leaderboards.</summary>
	public static readonly Color PlayerLabelColor = new Color(1.0f, 0.85f, 0.3f, 1.0f);

	public static readonly Color NonPlayerLabelColor = Color.white;

	/// <summary>Attack and defence stats lowered by a level difference.</summary>
	public static readonly Color AttackToneDownColor = new Color(0.6f, 0.6f, 0.6f, 1.0f);

	public static readonly Color DefenseToneDownColor = new Color(0.6f, 0.6f, 0.6f, 1.0f);

	/// <summary>Lost trophies on the score screen.</summary>
	public static readonly Color NegativeMetalAndMedalColor = new Color(1.0f, 0.29f, 0.13f, 1.0f);

	public static readonly Color ScoreScreenStatColor = Color.white;

	public static readonly Color StructureUnavailableColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);

	public static readonly Color VehicleUnavailableColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);

	public abstract void ApplyStyle();
}
