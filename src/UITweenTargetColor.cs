/*
 * Tweens a target's color between a captured original color and a configured target color. Awake
 * runs Init, which defaults the target to this object and reads the original color from a
 * UIWidget, else a renderer's material, else a light; if none exists it disables the component so
 * Play does nothing. OnDisable snaps any TweenColor back to the original and stops it.
 */
using System;
using UnityEngine;

public class UITweenTargetColor : MonoBehaviour
{
	[SerializeField] private GameObject m_TweenTarget = null;
	[SerializeField] private Color m_TargetColor = new Color(0.84f, 0.78f, 0.53f, 1f);
	[SerializeField] private float m_Duration = 0.14f;

	private Color m_OriginalColor;

	void Awake()
	{
		Init();
	}

	void OnDisable()
	{
		if (m_TweenTarget != null)
		{
			TweenColor colorTween = m_TweenTarget.GetComponent<TweenColor>();
			if (colorTween != null)
			{
				colorTween.color = m_OriginalColor;
				colorTween.enabled = false;
			}
		}
	}

	private void Init()
	{
		if (m_TweenTarget == null) 
		{
			m_TweenTarget = gameObject;
		}

		UIWidget widget = m_TweenTarget.GetComponent<UIWidget>();
		if (widget != null) 
		{
			m_OriginalColor = widget.color;
		}
		else
		{
			Renderer rend = m_TweenTarget.renderer;
			if (rend != null)
			{
				m_OriginalColor = rend.material.color;
			}
			else
			{
				Light light = m_TweenTarget.light;
				if (light != null)
				{
					m_OriginalColor = light.color;
				}
				else
				{
					Debug.LogError(NGUITools.GetHierarchy(gameObject) + " has nothing for UITweenTargetColor to color", this);
					this.enabled = false;
				}
			}
		}
	}

	public void Play(bool a_Forward, System.Action a_OnFinished = null)
	{
		if (enabled)
		{
			// Reverse plays tween back to the color captured in Init.
			TweenColor colorTween = TweenColor.Begin(m_TweenTarget, m_Duration, a_Forward ? m_TargetColor : m_OriginalColor);
			if (a_OnFinished != null)
			{
				colorTween.onFinished = (UITweener tweener) => { a_OnFinished(); };
			}
		}
	}

	public void PlayAndReverse(System.Action a_OnFinished)
	{
		// Runs forward first, then the reverse tween from its finish callback, then the caller's
		// callback.
		Play(true, () => { Play(false, a_OnFinished); });
	}

	public void PlayAndReverseRepeat()
	{
		// Keeps cycling until the component is disabled, since Play then does nothing and the
		// chain ends.
		PlayAndReverse(PlayAndReverseRepeat);
	}
}
