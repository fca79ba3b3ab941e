/*
 * Switches between two sets of objects depending on whether the player has unclaimed challenge
 * rewards. It reads the state on Start and in RefreshState, and follows the player's change event
 * between SubscribeToPlayer and UnsubscribeFromPlayer.
 */
using UnityEngine;

public class ChallengesButton : MonoBehaviour
{
	[SerializeField]
	GameObject[]		m_ShownNormally = null;
	[SerializeField]
	GameObject[]		m_ShownOnUnclaimedRewards = null;

	/// <summary>
	/// Stops double subscription. If no player exists yet, the flag stays false so a later call can
	/// try again.
	/// </summary>
	bool m_IsSubscribed = false;

	void Start()
	{
		Player player;
		if (Player.TryGetInstance(out player))
		{
			OnUnclaimedChallengeRewardsStatusChanged(player.HasUnclaimedChallengeRewards);
		}
	}

	public void SubscribeToPlayer()
	{
		Player player;
		if (m_IsSubscribed == false && Player.TryGetInstance(out player))
		{
			player.OnUnclaimedChallengeRewardsStatusChanged += OnUnclaimedChallengeRewardsStatusChanged;
			m_IsSubscribed = true;
		}
	}

	public void UnsubscribeFromPlayer()
	{
		if (m_IsSubscribed == true)
		{
			Player player;
			if (Player.TryGetInstance(out player))
			{
				player.OnUnclaimedChallengeRewardsStatusChanged -= OnUnclaimedChallengeRewardsStatusChanged;
			}

			// Cleared even when no player is found, so a later subscribe can attach to a new
			// player.
			m_IsSubscribed = false;
		}
	}

	public void RefreshState()
	{
		OnUnclaimedChallengeRewardsStatusChanged(Player.Get().HasUnclaimedChallengeRewards);
	}

	private void OnUnclaimedChallengeRewardsStatusChanged(bool a_HasUnclaimedChallengeRewards)
	{
		if (m_ShownNormally != null)
		{
			foreach (GameObject gameObject in m_ShownNormally)
			{
				if (gameObject != null)
				{
					gameObject.SetActive(!a_HasUnclaimedChallengeRewards);
				}
			}
		}
		if (m_ShownOnUnclaimedRewards != null)
		{
			foreach (GameObject gameObject in m_ShownOnUnclaimedRewards)
			{
				if (gameObject != null)
				{
					gameObject.SetActive(a_HasUnclaimedChallengeRewards);
				}
			}
		}
	}
}
