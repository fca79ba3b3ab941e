using System.Collections;
using UnityEngine;

/// <summary>
/// Drive the display of the total Credits amount, allowing it to tick up values when receiving Credits from building collections,
/// and also when adding new bonus earnings.
/// </summary>
public sealed class CreditsCounter : MonoBehaviour
{
	/// <summary>
	/// The amount of time that needs to have passed since our last count up before we start to tick up the current shown amount (instead of jumping to the new value).
	/// </summary>
	[SerializeField]
	private float m_TickingTimeSinceLastAmount = 1.0f;

	/// <summary>
	/// The text to show in our display for the total amount of credits.
	/// </summary>
	[SerializeField]
	private UILabel m_UILabel;

	/// <summary>
	/// The icon to apply our animation scales to.
	/// </summary>
	[SerializeField]
	private UISprite m_Icon;

	/// <summary>
	/// The names of the animation states we want to use to drive scale changes.
	/// </summary>
	[SerializeField]
	private string[] m_ScaleAnims;

	[SerializeField]
	private UILabel m_DeductionLabel;

	[SerializeField]
	private Animation m_DeductionAnimation;

	[SerializeField]
	private float m_DeductionAnimationStartDelay = 0.1f;

	[SerializeField]
	private float m_DeductionAnimationDuration = 0.75f;

	/// <summary>
	/// A wrapper that handles an internal integer value and ticking that value up, bubbling events to us when the value changes.
	/// </summary>
	private TweenTickPair m_Credits;

	/// <summary>
	/// Cached reference to the `gameObject` component on this component's game object.
	/// </summary>
	private GameObject m_CachedGameObject;

	/// <summary>
	/// Gets the cached `gameObject` component on this component's game object.
	/// </summary>
	/// <returns>The cached `gameObject` component, or null if unassigned.</returns>
	public GameObject CachedGameObject
	{
		get { return m_CachedGameObject; }
	}

	/// <summary>
	/// Sets up the component for the first time.
	/// </summary>
	private void Awake()
	{
		// The counter starts at zero, so only credits earned after Init are counted.
		m_Credits = new TweenTickPair(m_Icon, m_UILabel, 0, m_TickingTimeSinceLastAmount, string.Empty,
		                              string.Empty, ApplyValueToLabel, m_ScaleAnims);

		// Cache references
		m_CachedGameObject = gameObject;

		// Hide some things initially
		m_DeductionLabel.gameObject.SetActive(false);
	}

	/// <summary>
	/// Initialises connection to the squad for events when Credits increase.
	/// </summary>
	/// <param name="a_Squad">The squad.</param>
	public void Init(Squad a_Squad)
	{
		// This subscription is never removed, so calling Init twice with the same squad counts
		// every earning twice.
		a_Squad.OnCreditsEarned += OnCreditsEarned;
		m_UILabel.text = m_Credits.CurrentValue.ToString("N0");
	}

	/// <summary>
	/// Called when credits are earned by the squad.
	/// </summary>
	/// <param name="a_NumEarned">The amount of credits the squad earned.</param>
	private void OnCreditsEarned(int a_NumEarned)
	{
		// Tick to the new value, since this indicates new credits added.
		m_Credits.SetValue(m_Credits.TargetValue + a_NumEarned, false);
	}

	/// <summary>
	/// Apply the integer value of credits using the format we want, whether ticking, or jumping.
	/// </summary>
	/// <param name="a_Label">The label.</param>
	/// <param name="a_Value">The integer credits value we are ticking through.</param>
	private void ApplyValueToLabel(UILabel a_Label, int a_Value)
	{
		a_Label.text = a_Value.ToString("N0");
	}

	/// <summary>
	/// Tick our display value up as appropriate to reach the target amount of credits.
	/// </summary>
	private void Update()
	{
		m_Credits.Update(Time.deltaTime);
	}

	/// <summary>
	/// Plays an animation that shows the amount of credits what credits counter is no longer tied to after leaving the garage (in this player's team).
	/// </summary>
	/// <returns>The coroutine to run.</returns>
	/// <param name="a_CreditsLeftFraction">What fraction of the credits aren't tied to the player any more.</param>
	private IEnumerator PlayDeductionAnimation(float a_CreditsLeftFraction)
	{
		// First make sure there's a proper delay before we start showing this to allow the credits cap increase to have effect first.
		float elapsedTime = 0.0f;
		while (elapsedTime < m_DeductionAnimationStartDelay)
		{
			elapsedTime += Time.deltaTime;
			yield return null;
		}

		// Then show it with the percentage deducted that we were given.
		elapsedTime = 0.0f;

		// Figure out the new credit amount to use (we were assuming a decrease relative to the original credit amount up until now).
		int creditsLeft = Mathf.RoundToInt(m_Credits.TargetValue * a_CreditsLeftFraction);
		// Forced instant, so the deducted amount appears at once instead of ticking down.
		m_Credits.SetValue(creditsLeft, true);
		m_UILabel.text = m_Credits.CurrentValue.ToString("N0");

		// Show the percentage deductions
		int percentageDeducted = -(Mathf.RoundToInt((1.0f - a_CreditsLeftFraction) * 100.0f));
		m_DeductionLabel.text = percentageDeducted.ToString() + "%";
		m_DeductionLabel.gameObject.SetActive(true);

		if (m_DeductionAnimation != null)
		{
			m_DeductionAnimation.Play();
		}

		// Wait long enough for the UI animations to finish
		while (elapsedTime < m_DeductionAnimationDuration)
		{
			elapsedTime += Time.deltaTime;
			yield return null;
		}

		// The deduction label stays active after the animation stops.
		if (m_DeductionAnimation != null)
		{
			m_DeductionAnimation.Stop();
		}
	}

	/// <summary>
	/// Show our delayed animation between the credits and being tied to the player as a team permanently because they left the garage after getting fresh units.
	/// </summary>
	/// <param name="a_CreditsLeftFraction">The fraction of Credits that aren't retained by the player.</param>
	public void DeductCredits(float a_CreditsLeftFraction)
	{
		StartCoroutine(PlayDeductionAnimation(a_CreditsLeftFraction));
	}
}
