/*
 * Exposes the turret mount transforms assigned in the inspector through a getter.
 */
using UnityEngine;

public class HeadQuarters : MonoBehaviour
{
    [SerializeField]
    private Transform[] m_TurretMounts;

    public Transform[] TurretMounts { get { return m_TurretMounts; } }
}
