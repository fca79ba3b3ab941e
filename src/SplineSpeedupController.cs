/*
 * Drives the playback speed of a set of SplinePlayers from a hold-to-speed-up button, and can
 * pause and resume them. Holding the button sets HighSpeed and speeds up ability regeneration in
 * the squad, while releasing it returns to BaseSpeed. SetSpeed only affects players that are
 * playing, and while paused it just records the speed for Unpause to apply. In PvP missions the
 * button hides whenever visible enemies appear and shows again when their count drops to zero.
 * Once the button has been used, an enemy coming into view also drops speed and regeneration back
 * to normal.
 */
using UnityEngine;
using System.Collections.Generic;

public class SplineSpeedupController : ISpeedChanger
{
    #region Delegates

    public event System.Action<float> OnSpeedChanged;

    #endregion

    #region Member Variables

    bool m_IsPaused = false;
    float m_BaseSpeed = 1f;
    float m_HighSpeed = 1f;
    /// <summary>
    /// The speed Unpause restores; GetSpeed reports it, and SetSpeed records it, while paused.
    /// </summary>
    float m_SpeedBeforePause;

    Squad m_Squad;

    List<SplinePlayer> m_SplinePlayers = new List<SplinePlayer>();

    /// <summary>
    /// Set on the first press or release, so the PvP enemy handler resets speed only after the
    /// player has used the button.
    /// </summary>
    bool m_SpeedupOncePressed;

    GameObject m_SpeedupButton;

    #endregion

    #region Public Functions

    public SplineSpeedupController(AliveVisibleUnitCounter a_VisEnemyCounter, GameObject a_SpeedupButton, bool a_AllowSpeedUp, Squad a_Squad)
    {
        m_Squad = a_Squad;

        m_SpeedupButton = a_SpeedupButton;
        // Hidden first so it stays hidden when speed-up is not allowed.
        m_SpeedupButton.SetActive(false);

        if (a_AllowSpeedUp)
        {
            UIEventListener.Get(a_SpeedupButton).onPress += OnSpeedPressed;
            a_SpeedupButton.SetActive(true);

            if (MissionLoader.CurrentMission.MissionType == GameData.EMissionType.PVP)
            {
                a_VisEnemyCounter.UnitCountChanged += (a_UnitCount) =>
                {
                    if (a_UnitCount == 0)
                    {
                        a_SpeedupButton.SetActive(true);
                    }
                    else
                    {
                        a_SpeedupButton.SetActive(false);

                        if (m_SpeedupOncePressed)
                        {
                            SetSpeed(m_BaseSpeed);
                            SetRegenerationSpeedup(false);
                        }
                    }
                };
            }
        }
    }

    public float BaseSpeed
    {
        get { return m_BaseSpeed; }
        set { m_BaseSpeed = value; }
    }

    public float HighSpeed
    {
        get { return m_HighSpeed; }
        set { m_HighSpeed = value; }
    }

    public void AddSplinePlayer(SplinePlayer a_SpinePlayer)
    {
        m_SplinePlayers.Add(a_SpinePlayer);
    }

    public void SetSpeed(float a_Speed)
    {
        if (!m_IsPaused)
        {
            foreach (SplinePlayer player in m_SplinePlayers)
            {
                // Players that are not playing keep their old speed, but the new speed is still
                // emitted.
                if (player.IsPlaying)
                {
                    player.Speed = a_Speed;
                    player.ZoomerSpeed = a_Speed;
                }
            }

            EmitSpeed(a_Speed);
        }
        else
        {
            // No player is touched and no event fires; Unpause applies this speed later.
            m_SpeedBeforePause = a_Speed;
        }
    }

    public void EmitSpeed(float a_Speed)
    {
        if (OnSpeedChanged != null)
        {
            OnSpeedChanged(a_Speed);
        }
    }

    public float GetSpeed()
    {
        // With no players this returns 0; while paused it returns the remembered speed, otherwise
        // the first player's speed stands for the group.
        if (m_SplinePlayers.Count == 0)
        {
            return 0;
        }
        else
        {
            if (m_IsPaused)
            {
                return m_SpeedBeforePause;
            }
        }
        return m_SplinePlayers[0].Speed;
    }

    public void Pause()
    {
        if (!m_IsPaused)
        {
            foreach (SplinePlayer player in m_SplinePlayers)
            {
                if (player.IsPlaying)
                {
                    // The flag is set inside the loop, so the saved speed is the first playing
                    // player's; if none is playing, the controller never enters the paused state.
                    if (!m_IsPaused)
                    {
                        m_IsPaused = true;
                        m_SpeedBeforePause = player.Speed;
                    }

                    player.Speed = 0;
                    player.ZoomerSpeed = 0;
                }
            }
        }
    }

    public void Unpause()
    {
        if (m_IsPaused)
        {
            foreach (SplinePlayer player in m_SplinePlayers)
            {
                if (player.IsPlaying)
                {
                    player.Speed = m_SpeedBeforePause;
                    player.ZoomerSpeed = m_SpeedBeforePause;
                }
            }

            // Unpause restores speeds but emits no OnSpeedChanged event.
            m_IsPaused = false;
        }
    }

    public void DisableSpeedup()
    {
        m_SpeedupButton.SetActive(false);
        SetRegenerationSpeedup(false);
    }

    #endregion

    #region Private Functions

    void OnSpeedPressed(GameObject a_GameObject, bool a_Pressed)
    {
        m_SpeedupOncePressed = true;

        // onPress fires with true on press and false on release, so the speed-up lasts only while
        // the button is held.
        if (a_Pressed)
        {
            SetSpeed(m_HighSpeed);
        }
        else
        {
            SetSpeed(m_BaseSpeed);
        }

        SetRegenerationSpeedup(a_Pressed);
    }

    /// <summary>
    /// With no squad nothing changes; otherwise every ability manager either regenerates faster by
    /// GameData.GameValues.SpeedupSpeedMultiplier or returns to its default rate.
    /// </summary>
    public void SetRegenerationSpeedup(bool a_SpeedUp)
    {
        if (m_Squad != null)
        {
            AbilityManager[] abilityManagers = m_Squad.GetAbilityManagers();
            foreach (AbilityManager manager in abilityManagers)
            {
                if (a_SpeedUp)
                {
                    manager.SpeedUpRegeneration(GameData.GameValues.SpeedupSpeedMultiplier);
                }
                else
                {
                    manager.SetDefaultRegeneration();
                }
            }
        }
    }
    #endregion
}
