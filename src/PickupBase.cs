using System.Collections;
using UnityEngine;

public class PickupBase : VGPoolableObject
{
    [SerializeField] private DraggableObject m_DraggableObject;
    [SerializeField] private LayerMask m_RayCastLayers;
    [SerializeField] private float m_TimeToLiveOutScreen = 5f;

    private Collider m_Collider;
    private CheckFrustum m_FrustumChecker;
    private bool m_Visible;

    private Vector3 m_SpawnPosition;

    private InGameMenu m_InGameMenu;

    public bool Visible
    {
        get { return m_Visible; }
    }

    protected override void Awake()
    {
        // Subscribe to draggable events
        m_DraggableObject.OnDrag += OnDrag;
        // Subscribed once in Awake and never removed, so the handlers persist across pool reuse.
        m_DraggableObject.OnDragCancel += OnDragCancel;
        m_DraggableObject.OnDragRelease += OnDragRelease;

        // Get some components
        m_Collider = GetComponent(typeof(Collider)) as Collider;
        if (m_Collider == null)
        {
            Debug.LogError("No collider found on pickup!", this);
        }

        m_FrustumChecker = GetComponentInChildren<CheckFrustum>();
        if (m_FrustumChecker == null)
        {
            Debug.LogError("No FrustumChecker found on pickup!", this);
        }
        base.Awake();
    }

    private void OnVisibilityChanged(bool a_Visible)
    {
        // Frustum events are ignored while the pickup is disabled, so m_Visible keeps the false
        // set in OnDisable.
        if (Enabled)
        {
            // Became visible
            if (!m_Visible && a_Visible)
            {
                // Stop despawn coroutine
                StopCoroutine("WaitForDespawn");

                // Cache visibility
                m_Visible = a_Visible;
            }
            // Lost visibility
            else if (m_Visible && !a_Visible)
            {
                // Despawn starts only on a visible-to-hidden change; a repeated hidden report
                // while already hidden won't restart the timer.
                StartCoroutine("WaitForDespawn");

                // Cache visibility
                m_Visible = a_Visible;
            }
        }
    }

    public virtual void Spawn (Vector3 a_Position, Unit a_DroppingUnit)
    {
        if(!Enabled)
        {
            // Looked up on each spawn because pooled pickups outlive menu instances; the drag
            // handlers rely on this reference.
            m_InGameMenu = FindObjectOfType(typeof(InGameMenu)) as InGameMenu;
            Transform.position = a_Position;
            m_SpawnPosition = a_Position;
            Enable();

            // Enable collider
            m_Collider.enabled = true;

            // Cache current visibility
            m_Visible = m_FrustumChecker.Visible;

            // Monitor frustum
            m_FrustumChecker.VisibilityChangedEvent += OnVisibilityChanged;

            // Disable pickup if not visible
            if (!m_Visible)
            {
                // A pickup spawned off screen never gets a lost-visibility event, so the despawn
                // timer has to start here.
                StartCoroutine("WaitForDespawn");
            }
        }
        else
        {
            // Spawning an active pickup is treated as an error and the pickup is returned to the
            // pool.
            Debug.LogError("Tried to spawn already active pickup! " + this.name, this);
            Disable(true);
        }
    }

    public void Deactivate(){
        Disable(true);
    }

    public virtual void OnTapped(){}

    private IEnumerator WaitForDespawn()
    {
        yield return new WaitForSeconds(m_TimeToLiveOutScreen);
        Disable(true);
    }

    protected override void OnDisable ()
    {
        // Remove listeners
        m_FrustumChecker.VisibilityChangedEvent -= OnVisibilityChanged;
        // Stopping by name only works because the coroutine was also started by its name string.
        StopCoroutine("WaitForDespawn");

        // Reset visibility
        m_Visible = false;

        base.OnDisable();
    }

    // Called when the player starts to drag the pickup
    private void OnDrag ()
    {
        // Show the health aura
        m_InGameMenu.HealthAura.SetActive(true);
    }

    // Called when the player stops dragging the pickup without dropping it on a unit
    private void OnDragCancel ()
    {
        // Hide the health aura
        m_InGameMenu.HealthAura.SetActive(false);

        // Backup Reset
        this.transform.position = m_SpawnPosition;
    }

    // Called when the player drops the pickup
    private void OnDragRelease ()
    {
        // Get current ray
        Ray l_Ray = Camera.main.ScreenPointToRay(Input.mousePosition);

        // Raycast for the unit under the pickup
        RaycastHit l_RaycastHit;
        // Limited to 200 units and to m_RayCastLayers; a drop that hits nothing returns the pickup
        // to its spawn point.
        if (Physics.Raycast(l_Ray, out l_RaycastHit, 200f, m_RayCastLayers.value))
        {
            // Grab ref to unit
            Unit l_Unit = l_RaycastHit.collider.transform.parent.GetComponent<Unit>();
            if(l_Unit == null)
            {
                OnDragCancel();
            }
            else
            {
                // Check shield
                if(l_Unit.UnitShielding.Health >= l_Unit.UnitShielding.MaxHealth)
                {
                    OnDragCancel();
                }
                else
                {
                    // Make that shit heal brah
                    l_Unit.Heal();

                    // Hide the health aura
                    m_InGameMenu.HealthAura.SetActive(false);
                    
                    // Consumed pickups go straight back to the pool instead of waiting for the
                    // off-screen timer.
                    this.Deactivate();
                }
            }
        }
        else
        {
            OnDragCancel();
        }
    }
}
