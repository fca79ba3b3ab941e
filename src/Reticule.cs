/*
 * Positions a targeting reticule on the ground and sizes its circle and optional flag from one
 * position and scale.
 */
using UnityEngine;

public class Reticule : MonoBehaviour 
{
    #region Member Variables

    [SerializeField] Transform m_ReticuleCircle;
    [SerializeField] Transform m_ReticuleFlag;

    #endregion

    #region Public Functions

    public void Init(Vector3 a_Position, Vector3 a_Scale)
    {
        Vector3 position = a_Position;
        position.y = 0;
        transform.position = position;

        Vector3 scale = a_Scale;
        scale.y = 1;
        m_ReticuleCircle.localScale = scale;

        // The flag is raised to a_Position.y and scaled evenly by a_Scale.y; e.g. scale (3, 2, 3)
        // gives the circle (3, 1, 3) and the flag (2, 2, 2).
        if (m_ReticuleFlag != null)
        {
            position = Vector3.zero;
            position.y = a_Position.y;
            m_ReticuleFlag.localPosition = position;

            scale = new Vector3(a_Scale.y, a_Scale.y, a_Scale.y);
            m_ReticuleFlag.localScale = scale;
        }
    }

    #endregion
}
