/*
 * On click, asks the scene's MenuBase to switch to the assigned screen.
 */
using UnityEngine;

public class GoToScreen : MonoBehaviour
{
    public ScreenBase m_NextScreen;

    private MenuBase m_MainMenuScript;
    
    void Awake()
    {
        m_MainMenuScript = FindObjectOfType(typeof(MenuBase)) as MenuBase;
    }

    void OnClick()
    {
        if(m_NextScreen != null)
        {
            m_MainMenuScript.GoToScreen(m_NextScreen);
        }
    }
}
