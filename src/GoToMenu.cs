/*
 * Defines a click handler that does nothing.
 */
using UnityEngine;

public class GoToMenu : MonoBehaviour
{
    void OnClick()
    {

    }
}
