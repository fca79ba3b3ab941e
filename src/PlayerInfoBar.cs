/*
 * Top bar that shows the screen title, player name, rank, rank progress, credits, coins, trophies
 * and energy. Credits, coins and trophies each go through a TweenTickPair that Update advances
 * with real-time deltas, so the counts tick even when the game's time scale is zero. On enable,
 * two coroutines poll the player: every second for energy and every half second for the refill
 * countdown. SetAutoSyncEnergy(false) freezes both displays but leaves the loops running. The
 * other figures change only through SetValues or SetValuesFromPlayer.
 */
using System;
using System.Collections;
using UnityEngine;

public class PlayerInfoBar : IgnoreTimeScale
{
	/// <summary>
	/// Seconds of real time between energy bar refreshes; the countdown uses the half-second
	/// constant below.
	/// </summary>
	private const float m_EnergyUpdateDelta = 1f;

	private const float m_EnergyCountDownDelta = 0.5f;

	[SerializeField]
	private UILabel m_ScreenNameLabel;

	[SerializeField]
	private UILabel m_PlayerNameLabel;

	[SerializeField]
	private UISprite m_TrophiesIcon;

	[SerializeField]
	private UILabel m_TrophiesLabel;

	[SerializeField]
	private UISprite m_CreditsIcon;

	[SerializeField]
	private UILabel m_CreditsLabel;

	[SerializeField]
	private string m_CreditsAudioName;

	[SerializeField]
	private UISprite m_CoinsIcon;

	[SerializeField]
	private UILabel m_CoinsLabel;

	[SerializeField]
	private string m_CoinsAudioName;

	[SerializeField]
	private string m_CoinsLoopEndAudioName;

	[SerializeField]
	private string[] m_ScaleAnims;

	[SerializeField]
	private UILabel m_Rank;

	[SerializeField]
	private FilledSpriteAnimator m_AnimatedRankBar;

	[SerializeField]
	private RankUpAnimator m_RankupAnimator;

	[SerializeField]
	private UISprite m_EnergyIcon;

	[SerializeField]
	private UITweenTargetColor m_EnergyIconTween;

	[SerializeField]
	private UITweenTargetColor m_EnergyIconTutorialTween;

	[SerializeField]
	private UIFilledSprite[] m_EnergyBars;

	[SerializeField]
	private Transform[] m_EnergyBarScaleTransforms;

	[SerializeField]
	private UILabel m_EnergyCountdown;

	private UITweenTargetColor[] m_EnergyBarTweens;

	private TweenTickPair m_AnimatedCredits;

	private TweenTickPair m_AnimatedCoins;

	private TweenTickPair m_AnimatedTrophies;

	private bool m_AutoSyncEnergy = true;

	[SerializeField]
	private float m_TickingDuration = 1f;

	private void Awake()
	{
		// Each pair starts at zero. Credits and coins are formatted with thousands separators (N0)
		// into localized keys, while trophies are written as plain digits.
		m_AnimatedCredits = new TweenTickPair(m_CreditsIcon, m_CreditsLabel, 0, m_TickingDuration, m_CreditsAudioName, string.Empty, delegate(UILabel a_Label, int a_Value)
		{
			a_Label.localize.ReplacekeyWithString("Replace_Credits", a_Value.ToString("N0"));
		}, m_ScaleAnims);
		m_AnimatedCoins = new TweenTickPair(m_CoinsIcon, m_CoinsLabel, 0, m_TickingDuration, m_CoinsAudioName, m_CoinsLoopEndAudioName, delegate(UILabel a_Label, int a_Value)
		{
			a_Label.localize.ReplacekeyWithString("Replace_ItemPrice", a_Value.ToString("N0"));
		}, m_ScaleAnims);
		m_AnimatedTrophies = new TweenTickPair(m_TrophiesIcon, m_TrophiesLabel, 0, m_TickingDuration, string.Empty, string.Empty, delegate(UILabel a_Label, int a_Value)
		{
			a_Label.text = a_Value.ToString();
		}, m_ScaleAnims);
		int barCount = m_EnergyBars.Length;
		m_EnergyBarTweens = new UITweenTargetColor[barCount];
		for (int i = 0; i < barCount; i++)
		{
			// A bar without a UITweenTargetColor leaves a null entry here, and the energy loop
			// skips it.
			m_EnergyBarTweens[i] = m_EnergyBars[i].GetComponent<UITweenTargetColor>();
		}
		m_AutoSyncEnergy = true;
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		StartCoroutine(UpdateEnergy());
		StartCoroutine(UpdateEnergyCountdown());
	}

	public void SetTitle(string a_CurrentScreenTitle)
	{
		m_ScreenNameLabel.localize.key = a_CurrentScreenTitle;
	}

	public void SetAutoSyncEnergy(bool a_AutoSync)
	{
		m_AutoSyncEnergy = a_AutoSync;
	}

	public void SetValues(string a_Name, int a_Rank, int a_Credits, int a_Coins, int a_Trophies, float a_ProgressToNextRank, bool a_Snap)
	{
		m_PlayerNameLabel.text = UICommon.FormatForLabel(a_Name, m_PlayerNameLabel);
		m_Rank.localize.ReplacekeyWithString("Replace_PlayerRank", a_Rank.ToString());
		m_AnimatedRankBar.SetValue(a_ProgressToNextRank, a_Snap, null);
		m_AnimatedCredits.SetValue(a_Credits, a_Snap);
		m_AnimatedCoins.SetValue(a_Coins, a_Snap);
		m_AnimatedTrophies.SetValue(a_Trophies, a_Snap);
	}

	public void UpdateRankbar(int a_OldRank, int a_NewRank, float a_OldProgressToNextRank, float a_NewProgressToNextRank, float a_AnimationDuration, Action a_OnAnimationReady)
	{
		m_RankupAnimator.Animate(a_OldRank, a_NewRank, a_OldProgressToNextRank, a_NewProgressToNextRank, a_AnimationDuration, a_OnAnimationReady);
	}

	public void PlayRankBarTween(bool a_Forward)
	{
		m_RankupAnimator.PlayRankBarTween(a_Forward);
	}

	private void Update()
	{
		float deltaTime = UpdateRealTimeDelta();
		m_AnimatedCredits.Update(deltaTime);
		m_AnimatedCoins.Update(deltaTime);
		m_AnimatedTrophies.Update(deltaTime);
	}

	public void SetValuesFromPlayer(bool a_Snap = false)
	{
		Player player = Player.Get();
		SetValues(player.Name, player.Rank, player.Credits, player.Coins, player.Trophies, player.ProgressToNextRank, a_Snap);
	}

	private IEnumerator UpdateEnergy()
	{
		// The baseline is read when the coroutine starts, so the first poll pulses only if energy
		// changed after enabling.
		int oldEnergy = Player.Get().Energy;
		while (true)
		{
			Player player;
			if (m_AutoSyncEnergy && Player.TryGetInstance(out player))
			{
				int newEnergy = player.Energy;
				// The cast gives float division. For example, 15 energy with a maximum of 60 fills
				// each bar to 0.25, and the same fraction is written to each scale transform's x.
				float energyFraction = (float)newEnergy / GameData.GameValues.MaxEnergy;
				foreach (UIFilledSprite bar in m_EnergyBars)
				{
					bar.fillAmount = energyFraction;
				}
				foreach (Transform scaleTransform in m_EnergyBarScaleTransforms)
				{
					Vector3 localScale = scaleTransform.localScale;
					localScale.x = energyFraction;
					scaleTransform.localScale = localScale;
				}
				// The colour tweens pulse only when the value differs from the last poll;
				// otherwise the loop just rewrites the fills.
				if (newEnergy != oldEnergy)
				{
					oldEnergy = newEnergy;
					foreach (UITweenTargetColor tweenColor in m_EnergyBarTweens)
					{
						if (tweenColor != null)
						{
							tweenColor.PlayAndReverse(null);
						}
					}
					m_EnergyIconTween.PlayAndReverse(null);
				}
			}
			float timer = 0f;
			// Waits by adding up real-time deltas frame by frame, so the interval still passes
			// when the time scale is zero.
			while (timer < m_EnergyUpdateDelta)
			{
				timer += realTimeDelta;
				yield return null;
			}
		}
	}

	private IEnumerator UpdateEnergyCountdown()
	{
		while (true)
		{
			Player player;
			if (m_AutoSyncEnergy && Player.TryGetInstance(out player))
			{
				int energySecondsLeft = player.EnergyCountdownSeconds;
				// The label is hidden while the countdown is zero and shown otherwise.
				m_EnergyCountdown.gameObject.SetActive(energySecondsLeft != 0);
				if (energySecondsLeft != 0)
				{
					// Splits the total into hours, minutes and seconds, each padded to two digits.
					// For example, 3725 seconds leaves 5 seconds and 62 minutes, which split into
					// 2 minutes and 1 hour, shown as 01, 02 and 05. Hours are taken modulo 24.
					int secondsLeft = energySecondsLeft % 60;
					energySecondsLeft /= 60;
					int minutesLeft = energySecondsLeft % 60;
					energySecondsLeft /= 60;
					int hoursLeft = energySecondsLeft % 24;
					m_EnergyCountdown.localize.ReplacekeyWithString("Replace_Hours", hoursLeft.ToString("D2"));
					m_EnergyCountdown.localize.ReplacekeyWithString("Replace_Minutes", minutesLeft.ToString("D2"));
					m_EnergyCountdown.localize.ReplacekeyWithString("Replace_Seconds", secondsLeft.ToString("D2"));
				}
			}
			float timer = 0f;
			while (timer < m_EnergyCountDownDelta)
			{
				timer += realTimeDelta;
				yield return null;
			}
		}
	}

	/// <summary>
	/// Highlights the credits icon; the matching Stop method passes false to turn the highlight
	/// off.
	/// </summary>
	public void PlaySteelIconHighlight()
	{
		m_AnimatedCredits.IconHighlight(true);
	}

	public void StopSteelIconHighlight()
	{
		m_AnimatedCredits.IconHighlight(false);
	}

	public void PlayTrophyIconHighlight()
	{
		m_AnimatedTrophies.IconHighlight(true);
	}

	public void StopTrophyIconHighlight()
	{
		m_AnimatedTrophies.IconHighlight(false);
	}

	public void TutorialHighlightFuelIcon()
	{
		m_EnergyIconTutorialTween.PlayAndReverseRepeat();
	}
}
