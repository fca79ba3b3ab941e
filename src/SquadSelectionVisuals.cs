/*
 * Shows a squad's selection highlight, made of a default visual plus one of three ability visuals
 * picked by class index. Init must run first: it finds the scene's Squad and picks the class
 * visual that ShowSelectionVisuals and Update then switch on and off. While the highlight is
 * shown, Update checks every frame whether the ability can be used and updates the class visual to
 * match.
 */
using UnityEngine;

public class SquadSelectionVisuals : MonoBehaviour
{
    [SerializeField]
    private AbilityManager m_AbilityManager;

    [SerializeField]
    private AudioPlayer m_AudioPlayer;

    [SerializeField]
    private GameObject m_DefaultVisuals;

    [SerializeField]
    private GameObject m_LaserVisuals;

    [SerializeField]
    private GameObject m_RocketsVisuals;

    [SerializeField]
    private GameObject m_BombVisuals;

    /// <summary>
    /// Found in the scene by Init; its AbilitiesEnabled flag decides whether the class visual may
    /// show.
    /// </summary>
    private Squad m_Squad;

    /// <summary>
    /// Holds the laser, rockets or bomb object chosen by Init; Init deactivates the other two.
    /// </summary>
    private GameObject m_ClassSelectionVisuals;

    private bool m_ShowSelectionVisuals;

    public void Init(int a_ClassIndex)
    {
        m_Squad = FindObjectOfType(typeof(Squad)) as Squad;

		switch(a_ClassIndex)
        {
	    	case 0: 
	    	{
                m_ClassSelectionVisuals = m_LaserVisuals;
                m_RocketsVisuals.SetActive(false);
                m_BombVisuals.SetActive(false);
                break;
            }

	    	case 1: 
	    	{
                m_LaserVisuals.SetActive(false);
                m_ClassSelectionVisuals = m_RocketsVisuals;
                m_BombVisuals.SetActive(false);
                break;
            }

	    	case 2: 
	    	{
                m_LaserVisuals.SetActive(false);
                m_RocketsVisuals.SetActive(false);
                m_ClassSelectionVisuals = m_BombVisuals;
                break;
            }

	    	default: 
	    	{
		    	Debug.LogError(this + " got passed a class index that does not exist");
                break;
        	}
        }

        // Units start unselected, so this also deactivates the class visual Init just chose.
        ShowSelectionVisuals(false);
    }

    public void ShowSelectionVisuals(bool a_Show)
    {
        m_ShowSelectionVisuals = a_Show;
        m_DefaultVisuals.SetActive(a_Show);

        // The class visual appears only if the ability is available and squad abilities are
        // enabled; the sound plays on every show.
        if(a_Show)
        {
            m_ClassSelectionVisuals.SetActive(m_AbilityManager.IsAbilityAvailable && m_Squad.AbilitiesEnabled);
            m_AudioPlayer.Play();
        }
        else
        {
            m_ClassSelectionVisuals.SetActive(false);
        }
    }

    private void Update()
    {
        if(m_ShowSelectionVisuals)
        {
            // Unlike ShowSelectionVisuals, this also hides the class visual while the ability is
            // targeting. The activeSelf checks mean SetActive is called only when the state
            // actually changes.
            if(m_AbilityManager.IsAbilityAvailable && !m_AbilityManager.IsTargeting && m_Squad.AbilitiesEnabled)
            {
                if(!m_ClassSelectionVisuals.activeSelf)
                {
                    m_ClassSelectionVisuals.SetActive(true);
                }
            }
            else if(m_ClassSelectionVisuals.activeSelf)
            {
                m_ClassSelectionVisuals.SetActive(false);
            }
        }
    }
}
