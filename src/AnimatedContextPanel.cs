/*
 * Shows and hides a panel by playing its Animation's default clip forward or in reverse, keeping
 * child colliders off while it moves. ShowPanel starts a coroutine that waits for playback to end,
 * then restores the colliders and raises OnAnimDone. HidePanel stops that coroutine, disables the
 * colliders and plays the clip backwards. m_CurrentEnabled holds the last requested state, and
 * SetPanel uses it to ignore repeated requests.
 */
using System;
using System.Collections;
using UnityEngine;

public class AnimatedContextPanel : MonoBehaviour
{
	AnimationState m_State;
	Collider[] m_Colliders;
	bool m_CurrentEnabled;
	
	public event Action OnAnimDone;
	
	public void Awake()
	{
		GetAllColliders();
		// Caches the state of the default clip, so an Animation with a clip must be on this
		// object.
		m_State = animation[animation.clip.name];
	}
	
	public void SetInitialState( bool a_Enabled )
	{
		if ( a_Enabled )
		{
			m_CurrentEnabled = a_Enabled;
			// The colliders stay off while the panel animates in; AnimationCoroutine turns them
			// back on afterwards.
			SetColliders(false);
			ShowPanel();
		}
		else
		{
			m_CurrentEnabled = a_Enabled;
			SetColliders(m_CurrentEnabled);
			
			// Execute AnimationState blind to set the correct weight and time
			// (using this method will keep any additive states from overriding)
			float originalWeight = m_State.weight;
			
			m_State.speed = 1.0f;
			m_State.enabled = true;
			m_State.weight = 1.0f;
			animation.Sample();
			m_State.weight = originalWeight;
			m_State.enabled = false;
		}
	}
	
	public void SetPanel( bool a_Enabled )
	{
		if ( m_CurrentEnabled != a_Enabled )
		{
			if ( a_Enabled )
			{
				ShowPanel();	
			}else
			{
				HidePanel();
			}
		}
	}
	
	public void ShowPanel()
	{
		m_CurrentEnabled = true;
		// The speed is reset to forward because HidePanel leaves it at -1.
		m_State.speed = 1.0f;
		animation.Play();
		StartCoroutine("AnimationCoroutine");
	}
	
	public void HidePanel()
	{
		m_CurrentEnabled = false;
		SetColliders(false);
		StopCoroutine("AnimationCoroutine");
		// If playback has stopped, the reverse play starts from the clip's end, the fully shown
		// pose; otherwise it reverses from the current point.
		if ( !animation.isPlaying )
		{
			m_State.time = m_State.length;	
		}
		// Negative speed plays backwards. No coroutine runs, so OnAnimDone is not raised when the
		// panel hides.
		m_State.speed = -1.0f;
		animation.Play();
	}
	
	void SetColliders( bool a_Enabled )
	{
		if ( m_Colliders == null )
		{
			GetAllColliders();
		}
		
		foreach( Collider col in m_Colliders )
		{
			Button3D b3d = col.gameObject.GetComponent<Button3D>();
			// A Button3D that reports itself disabled keeps its collider off whatever a_Enabled
			// is.
			if ( b3d != null && !b3d.isEnabled )
			{
				col.enabled = false;	
			}else {
				col.enabled = a_Enabled;
			}
		}
	}
	
	IEnumerator AnimationCoroutine()
	{
		while( animation.isPlaying )
		{
			yield return null;
		}
		
		SetColliders(m_CurrentEnabled);
		
		if ( OnAnimDone != null )
		{
			OnAnimDone();
		}
	}
	
	void GetAllColliders()
	{
		m_Colliders = gameObject.GetComponentsInChildren<Collider>();
	}
}
