/*
 * Animates one result row on the end screen: a bar graphic with its background, a number label
 * that counts up from zero, an icon, and an optional bonus badge. Init must run first, because it
 * zeroes the label, records the label's clip names and sizes the counter-audio slots. The public
 * coroutines each check a shared interruption flag every frame. Once InterruptAnimation has been
 * called, each of them finishes at once, and the bar and label animations are snapped to their
 * final frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ScoreBar : MonoBehaviour
{
	[SerializeField] private string m_ReplaceKey;
	[SerializeField] private UILabel m_Label;
	[SerializeField] private Animation m_ScoreBar;
	[SerializeField] private Animation m_ScoreBarBg;
    [SerializeField] private Animation m_IconAnimation;
    [SerializeField] private UITweenTargetColor m_IconTween;
    [SerializeField] private UISprite m_IconSprite;
    [SerializeField] private string[] m_IconSpriteNames;
    [SerializeField] private GameObject m_NodeToShowForSpecialEvent;
    [SerializeField] private UILabel m_BonusPercentageLabel;
	[SerializeField] private Animation m_LabelAnimation;
    [SerializeField] private string m_ScoreBarAudioName;
    [SerializeField] private string[] m_CounterAudioNames;
    [SerializeField] private string m_CounterLoopEndAudioName;

	/// <summary>
	/// Holds the clip names of m_LabelAnimation in iteration order; the ticker plays entry 0 while
	/// counting and entry 1 when done, so at least two clips are needed.
	/// </summary>
	private List<string> m_LabelAnimationNames;
	/// <summary>
	/// Only ever set to true, in InterruptAnimation; nothing in this class clears it.
	/// </summary>
	private bool m_AnimationInterrupted;
    /// <summary>
    /// Holds one slot per counter sound, so a sound still playing from an earlier ticker run is
    /// reused rather than started twice.
    /// </summary>
    private PoolableReference<AudioObject>[] m_PlayingAudio;

    public void Init()
    {
        m_PlayingAudio = new PoolableReference<AudioObject>[m_CounterAudioNames.Length];

        m_Label.localize.ReplacekeyWithString(m_ReplaceKey, "0");
        m_LabelAnimationNames = new List<string>();
        // Iterating an Animation yields its AnimationState entries, one per clip.
        foreach (AnimationState animationState in m_LabelAnimation)
        {
            m_LabelAnimationNames.Add(animationState.name);
        }

        if (m_NodeToShowForSpecialEvent != null)
        {
            m_NodeToShowForSpecialEvent.SetActive(false);
        }
    }

    public void SetBonus(int a_Bonus)
    {
        // a_Bonus is in hundredths, so 100 means no bonus and the badge shows only above it.
        bool showBonus = a_Bonus > 100;

        if (m_NodeToShowForSpecialEvent != null)
        {
            m_NodeToShowForSpecialEvent.SetActive(showBonus);
        }

        if (m_BonusPercentageLabel != null && showBonus)
        {
            //get the whole number, then the decimal, no rounding needed
            int wholeNumber = a_Bonus / 100;
            int decimals = a_Bonus % 100;
            string decimalString = wholeNumber.ToString();
            // Only the first decimal digit is kept, truncated: 125 splits into 1 and 25 and shows
            // "1.2", 200 shows "2", and 105 shows "1.0".
            if (decimals > 0)
            {
                int firstDecimal = decimals / 10;
                decimalString += "." + firstDecimal.ToString();
            }

            m_BonusPercentageLabel.localize.ReplacekeyWithString("Replace_BonusPercentage", decimalString);
        }
    }

    public bool IsActive()
    {
        return this.gameObject.activeSelf;
    }

	public void InterruptAnimation()
	{
		m_AnimationInterrupted = true;
	}

	/// <summary>
	/// Steps the inner coroutine by hand instead of yielding it whole, so the interruption flag is
	/// checked between frames.
	/// </summary>
	public IEnumerator PlayBarAnimations()
	{
		Animation[] anims = new Animation[] { m_ScoreBar, m_ScoreBarBg };
        AudioController.Play(m_ScoreBarAudioName);
		IEnumerator coroutine = PlayAnimations(anims);

		while (!m_AnimationInterrupted && coroutine.MoveNext())
		{
			yield return coroutine.Current;
		}

		// Interrupted bars jump to their end pose rather than stopping mid-animation.
		if (m_AnimationInterrupted)
		{
			SkipToAnimationEnds(anims);
		}
	}

	public IEnumerator PlayStatsTickerAnimation(int a_FinalValue, float a_AnimationDuration, System.Action<int> a_StatUpdateAction)
	{
		m_LabelAnimation.Play(m_LabelAnimationNames[0]);

        // Starts a counter sound only if its slot is empty or its pooled object is gone, so
        // repeated calls don't stack copies.
        for (int i = 0; i < m_PlayingAudio.Length; ++i)
        {
            if (m_PlayingAudio[i] == null || m_PlayingAudio[i].Get() == null)
            {
                m_PlayingAudio[i] = new PoolableReference<AudioObject>(AudioController.Play(m_CounterAudioNames[i]));
            }
        }

        float statTime = 0f;
		int numToDisplay = 0;

        // The loop ends once elapsed time reaches the duration, and a zero duration skips straight
        // to the final value.
        while (!m_AnimationInterrupted && statTime < a_AnimationDuration)
		{
			statTime += Time.deltaTime;
			int prevNumDisplayed = numToDisplay;
            // The count is linear in elapsed time and floored: a final value of 1000 over 2
            // seconds shows 250 at 0.5 seconds.
            numToDisplay = Mathf.FloorToInt(a_FinalValue*(statTime/a_AnimationDuration));

			UpdateStatValue(numToDisplay, prevNumDisplayed, a_StatUpdateAction);

			yield return null;
		}

		// Reaching the exact final value here, also after an interruption, makes the increments
		// passed to a_StatUpdateAction add up to a_FinalValue, since counting starts from 0.
		UpdateStatValue(a_FinalValue, numToDisplay, a_StatUpdateAction);

        for (int i = 0; i < m_PlayingAudio.Length; ++i)
        {
            if (m_PlayingAudio[i] != null)
            {
                AudioObject audioObj = m_PlayingAudio[i].Get();

                if (audioObj != null)
                {
                    audioObj.Stop();
                }
            }
        }

        if (!string.IsNullOrEmpty(m_CounterLoopEndAudioName))
        {
            AudioController.Play(m_CounterLoopEndAudioName);
        }

		// Stopping first ends the counting clip before the finishing clip in slot 1 starts.
		m_LabelAnimation.Stop();
		m_LabelAnimation.Play(m_LabelAnimationNames[1]);
	}

	public IEnumerator PlaySpriteAndLabelAnimation()
	{		
		List<Animation> anims = new List<Animation>();

		// With no label animation the list is empty and the coroutine ends at once.
		if (m_Label != null && m_Label.animation != null)
		{
			anims.Add(m_Label.animation);
		}

		IEnumerator coroutine = PlayAnimations(anims);

		while (!m_AnimationInterrupted && coroutine.MoveNext())
		{
			yield return coroutine.Current;
		}

		if (m_AnimationInterrupted)
		{
			SkipToAnimationEnds(anims);
		}
	}

    /// <summary>
    /// Counts down by frame time and ends early if interrupted.
    /// </summary>
    public IEnumerator Wait(float a_WaitTime)
    {
	    float waitTime = a_WaitTime;
	    while (!m_AnimationInterrupted && waitTime > 0f)
	    {
	        waitTime -= Time.deltaTime;
	        yield return null;
	    }
    }

    public void PlayIconAnimation()
    {
        m_IconAnimation.Play();
        // The tween plays with true, then on completion plays again with false and no further
        // callback.
        m_IconTween.Play(true, () => m_IconTween.Play(false, null));
    }

    public void ChangeIconSprite(int a_SpriteNameIndex)
    {
        m_IconSprite.spriteName = m_IconSpriteNames[a_SpriteNameIndex];
    }

    public void SetLabelColor(Color color)
    {
        m_Label.color = color;
    }

	private void UpdateStatValue(int a_NewValue, int a_PreviousValue, System.Action<int> a_StatUpdateAction)
	{
		// Skips frames where the floored value didn't change, so the label and callback update
		// only on real changes.
		if (a_NewValue != a_PreviousValue)
		{
			// "N0" adds group separators and no decimals for the current culture, e.g. 12345
			// becomes "12,345" under en-US.
			m_Label.localize.ReplacekeyWithString(m_ReplaceKey, a_NewValue.ToString("N0"));

			if (a_StatUpdateAction != null)
			{
				// The callback receives the increase since the last shown value, not the running
				// total.
				a_StatUpdateAction(a_NewValue - a_PreviousValue);
			}
		}
	}

	private IEnumerator PlayAnimations(IEnumerable<Animation> a_Anims)
	{
		foreach (Animation anim in a_Anims)
		{
			anim.Play();
		}

		// Waits until every animation has stopped, checking once per frame.
		while (IsAnyAnimationPlaying(a_Anims))
		{
			yield return null;
		}
	}

	private static bool IsAnyAnimationPlaying(IEnumerable<Animation> a_Anims)
	{
		foreach (Animation anim in a_Anims)
		{
			if (anim.isPlaying)
			{
				return true;
			}
		}

		return false;
	}

	private static void SkipToAnimationEnds(IEnumerable<Animation> a_Anims)
	{
		foreach (Animation anim in a_Anims)
		{
			// A stopped animation is played first so its states are active when they are moved to
			// the end.
			if (!anim.isPlaying)
			{
				anim.Play();
			}

			foreach (AnimationState animState in anim)
			{
				animState.normalizedTime = 1f;
			}

			// Sample writes the end pose to the object right away, before Stop halts playback.
			anim.Sample();
			anim.Stop();
		}
	}
}
