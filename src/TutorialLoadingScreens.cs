/*
 * Shows at most one of a set of screen objects at a time, tracking the shown index with -1 meaning
 * none.
 */
using UnityEngine;

public class TutorialLoadingScreens : MonoBehaviour
{
    [SerializeField]
    private GameObject[] m_LoadScreens;

    private int m_CurrentScreen = -1;
    
    void Awake()
    {
        foreach(GameObject go in m_LoadScreens)
        {
            go.SetActive(false);
        }

        m_CurrentScreen = -1;
    }

    public void ShowScreen(int screenIndex)
    {
        if(screenIndex != m_CurrentScreen)
        {
            // The previous screen is hidden first, so only one stays active.
            HideScreen();

            m_LoadScreens[screenIndex].SetActive(true);

            m_CurrentScreen = screenIndex;
        }
    }

    public void HideScreen()
    {
        if(m_CurrentScreen >= 0)
        {
            m_LoadScreens[m_CurrentScreen].SetActive(false);
            m_CurrentScreen = -1;
        }
    }


}
