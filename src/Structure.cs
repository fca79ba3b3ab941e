/*
 * Base component for a structure placed in a district. The public Init parents the structure to
 * its district, positions it, looks up its definition and sets targetability and health on
 * UnitShielding. It then builds extras that depend on usage: in attack mode a health bar and a
 * hidden destroyed model, and in editor mode interaction animations, a context UI and a build
 * grid. When the structure dies, the destroyed model is enabled and OnStructureDestroyed is
 * raised. Awake caches Unit and UnitShielding, which Init relies on, and subclasses hook in
 * through OnInit, OnMove and the virtual context-UI methods.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Unit))]
public class Structure : MonoBehaviour 
{
    [SerializeField]
    InteractionAnimations m_InteractionAnimations;

    [SerializeField]
    GameObject m_Model;
    [SerializeField]
    GameObject m_Collider;

    [SerializeField]
    StructureBuildGrid m_StructureBuildGridPrefab;

    [SerializeField]
    GameObject m_DestroyedPrefab;

    [SerializeField]
    HealthBar m_HealthBarPrefab;
    [SerializeField]
    Transform m_HealthBarNode;

    [SerializeField]
    StructureContextUIComposite m_ContextUIPrefab;

    /// <summary>
    /// The base ShowContextUI receives a mode but does not read it.
    /// </summary>
    public enum EContextUIMode
    {
        Default,
        Minimal
    }

    /// <summary>
    /// Filled by the protected Init through FindValidStructureDefinition, so Definition and every
    /// property built on it are only meaningful after Init.
    /// </summary>
    GameData.StructureDefinition m_Definition;
    StructurePlacement m_Placement;

    Unit m_Unit;
    UnitShielding m_UnitShielding;
    protected District m_District;
    protected HealthBar m_HealthBarInstance;
    GameObject m_DestroyedModelInstance;
    StructureBuildGrid m_StructureBuildGrid;
    protected StructureContextUIComposite m_ContextUI;

    /// <summary>
    /// Records whether the collider is currently lifted by 0.1. This lets each raise and lower
    /// happen only once, however often the state is set.
    /// </summary>
    bool m_ColliderInvalidPosition;

    public event Action OnStructureDestroyed;


    public GameData.StructureDefinition Definition { get { return m_Definition; } }
    public IntVector2 GridPosition { get { return m_Placement.Position; } }
    public int DistrictID { get { return m_District.ID; } }
    public StructurePlacement Placement { get { return m_Placement; } }

    /// <summary>
    /// Moves from the transform's position by (width−1)/2 cells along +x and (height−1)/2 cells
    /// along −z, at 6 units per cell. A 3×2 structure gets x + 6 and z − 3.
    /// </summary>
    public virtual Vector3 Centre
    {
        get
        {
            Vector3 centre = this.transform.position;;
            centre.x += (Definition.m_StructureWidth -1) * .5f * 6.0f;
            centre.z -= (Definition.m_StructureHeight -1) * .5f * 6.0f;
            return centre;
        }
    }
    public IntVector2 GridDimensions
    {
        get { return new IntVector2(Definition.m_StructureWidth, Definition.m_StructureHeight); }
    }
    public Vector3 WorldDimensions
    {
        get
        {
            IntVector2 gridDimensions = GridDimensions;
            return new Vector3(gridDimensions.x * 6.0f, 0.0f, gridDimensions.y * 6.0f);
        }
    }

    public Unit Unit { get { return m_Unit; } }
    public UnitShielding UnitShielding { get { return m_UnitShielding; } }



    public GameObject Model { get { return m_Model; } }
    protected virtual GameObject DestroyedPrefab { get { return m_DestroyedPrefab; } }

    protected int UIDefenseValue
    {
        get { return UICommon.GetUIDefenseValue(Definition.m_HitPoints); }
    }

    /// <summary>
    /// The health bar is attached to the structure itself when no dedicated node is assigned.
    /// </summary>
    protected virtual void Awake()
    {
        if (m_HealthBarNode == null)
        {
            m_HealthBarNode = this.transform;
        }

        m_Unit = GetComponent<Unit>();
        m_UnitShielding = GetComponent<UnitShielding>();

    }

    /// <summary>
    /// The definition must be loaded before UpdateUnitShielding, which reads its hit points. The
    /// death handler is only attached for structures that have hit points.
    /// </summary>
    protected void Init(GameData.EStructureType a_Type, int a_Level, PlayerBase.EUsage a_Usage)
    {
        GameData.FindValidStructureDefinition(a_Type, a_Level, out m_Definition);

        if (m_Definition.m_HitPoints > 0)
        {
            UnitShielding.EventUnitDied += StructureDestroyed;
        }

        UpdateUnitShielding();

        if (a_Usage == PlayerBase.EUsage.AttackMode)
        {
            if (m_HealthBarPrefab != null)
            {
                HealthBar healthBarInstance = (HealthBar)Instantiate(m_HealthBarPrefab, m_HealthBarNode.position, Quaternion.identity);
                healthBarInstance.transform.parent = m_HealthBarNode;

                m_HealthBarInstance = healthBarInstance;
            }

            if (DestroyedPrefab != null)
            {
                // The destroyed model is created as a sibling with the same local position and
                // scale. It is preloaded and then disabled, and it stays hidden until
                // StructureDestroyed enables it.
                m_DestroyedModelInstance = (GameObject)Instantiate(DestroyedPrefab);

                Transform destroyedNode = m_DestroyedModelInstance.transform;
                Transform structureTransform = transform;

                destroyedNode.parent = structureTransform.parent;
                destroyedNode.localPosition = structureTransform.localPosition;
                destroyedNode.localScale = structureTransform.localScale;

                AnimatedHierarchy animHierarchy = m_DestroyedModelInstance.GetComponent<AnimatedHierarchy>();

                animHierarchy.PreloadOnStart = true;
                animHierarchy.Init();
                animHierarchy.Preload();
                animHierarchy.Disable();
            }

            if (m_InteractionAnimations != null)
            {
                // Interaction animations are only used in editor mode, so attack mode switches
                // them off.
                m_InteractionAnimations.gameObject.SetActive(false);
            }
        }
        else if(a_Usage == PlayerBase.EUsage.EditorMode)
        {
            if (m_InteractionAnimations != null)
            {
                m_InteractionAnimations.Init(this);
            }

            if (m_ContextUIPrefab != null)
            {
                m_ContextUI = (StructureContextUIComposite)Instantiate(m_ContextUIPrefab);
                m_ContextUI.transform.parent = transform;
                m_ContextUI.Hide();
            }

            if (m_StructureBuildGridPrefab != null)
            {
                m_StructureBuildGrid = (StructureBuildGrid)Instantiate(m_StructureBuildGridPrefab);
                m_StructureBuildGrid.transform.parent = this.transform;
                // Places the grid under the middle of the footprint and 1 unit up, using the same
                // offset as Centre. A width of 3 gives x = (1.5 − 0.5) × 6 = 6.
                m_StructureBuildGrid.transform.localPosition = new Vector3(((float)Definition.m_StructureWidth * .5f - .5f) * 6.0f, 1.0f, -((float)Definition.m_StructureHeight * .5f - .5f) * 6.0f );
                m_StructureBuildGrid.Init(GridDimensions.x, GridDimensions.y);
            }
        }
    }

    /// <summary>
    /// Placement and district are stored first so that SetPosition writes into this placement. The
    /// protected Init then loads the definition, and OnInit runs last so subclasses see fully
    /// set-up state.
    /// </summary>
    public void Init(StructurePlacement a_Placement, District a_District, Vector3 a_WorldPosition, PlayerBase.EUsage a_Usage)
    {
        m_Placement = a_Placement;
        m_District = a_District;
        transform.parent = a_District.transform;

        SetPosition(a_Placement.Position, a_WorldPosition);
        Init(a_Placement.StructureType, a_Placement.Level, a_Usage);

        OnInit(a_Placement, a_Usage);
    }

    /// <summary>
    /// With hit points above zero, the structure is targetable and starts at its rounded hit
    /// points. With zero or fewer, it is untargetable and takes no damage.
    /// </summary>
    void UpdateUnitShielding()
    {
        if (Definition.m_HitPoints > 0)
        {
            Unit.SetUnitTargetable();
            UnitShielding.DamageReceiveMode = UnitShielding.EDamageReceiveMode.DAMAGE;
            UnitShielding.SetInitialHealth(Mathf.RoundToInt(Definition.m_HitPoints));
        }
        else
        {
            Unit.SetUnitUntargetable();
            UnitShielding.DamageReceiveMode = UnitShielding.EDamageReceiveMode.IMPERVIOUS;
        }
    }

    public void SetPosition(IntVector2 a_GridCoordinates, Vector3 a_WorldPosition)
    {
        m_Placement.Position = a_GridCoordinates;
        transform.position = a_WorldPosition;
    }

    public void SetBuildgrid(StructureBuildGrid.EBuildgridType a_BuildgridType)
    {
        if (m_StructureBuildGrid != null)
        {
            m_StructureBuildGrid.SetBuildgrid(a_BuildgridType);
        }
    }

    public void SetInteractionState(InteractionAnimations.EInteractionState a_InteractionState)
    {
        if (m_InteractionAnimations != null)
        {
            m_InteractionAnimations.SetInteractionState(a_InteractionState);
        }

        if (m_Collider != null)
        {
            // An invalid position lifts the collider 0.1 up in world space, and any other state
            // lowers it back. The flag stops repeated calls from stacking the offset.
            if(a_InteractionState == InteractionAnimations.EInteractionState.Invalid)
            {
                if (!m_ColliderInvalidPosition)
                {
                    m_Collider.transform.Translate(0, 0.1f, 0, Space.World);
                    m_ColliderInvalidPosition = true;
                }
            }
            else
            {
                if(m_ColliderInvalidPosition)
                {
                    m_Collider.transform.Translate(0, -0.1f, 0, Space.World);
                    m_ColliderInvalidPosition = false;
                }
            }
        }
    }

    /// <summary>
    /// With interaction animations, the model is hidden and the animation is given both the
    /// caller's callback and a step that removes the old model and shows this one again. Without
    /// them, the old model is destroyed and the callback runs at once.
    /// </summary>
    public void ShowUpgradeAnimations(GameObject a_StructureToUpgradeModel = null, Action a_CallbackWhenDone = null)
    {
        if (m_InteractionAnimations != null)
        {
            ToggleModel(false);

            m_InteractionAnimations.ShowUpgradeAnimations(a_CallbackWhenDone, () =>
                                                                              {
                                                                                if(a_StructureToUpgradeModel != null)
                                                                                {
                                                                                    Destroy(a_StructureToUpgradeModel);
                                                                                }

                                                                                ToggleModel(true);
                                                                              });
        }
        else
        {
            if (a_StructureToUpgradeModel != null)
            {
                Destroy(a_StructureToUpgradeModel);
            }

            if (a_CallbackWhenDone != null)
            {
                a_CallbackWhenDone();
            }
        }
    }

    void ToggleModel(bool a_Enable)
    {
        if (m_Model != null)
        {
            m_Model.SetActive(a_Enable);
        }
    }

    public Color32 GetMorphingColor(IntVector2 a_GridPosition)
    {
        if (m_StructureBuildGrid != null)
        {
            // Converts a grid position in the district into coordinates inside the footprint. A
            // structure at (4,7) queried at (5,7) reads node (1,0).
            IntVector2 localPosition = a_GridPosition - GridPosition;
            return m_StructureBuildGrid.GetMorphingColor(localPosition);
        }

        // Plain white when there is no build grid to sample.
        return new Color32(255, 255, 255, 255);
    }

    void StructureDestroyed(UnitShielding a_UnitShielding)
    {
        if (m_DestroyedModelInstance != null)
        {
            AnimatedHierarchy animHierarchy = m_DestroyedModelInstance.GetComponent<AnimatedHierarchy>();
            animHierarchy.Enable();
        }

        if (OnStructureDestroyed != null)
        {
            OnStructureDestroyed();
        }
    }

    public Vector2 GetContextUIViewportPosition(Camera a_Camera, Vector3 a_WorldSpaceOffset)
    {
        Vector3 position = Centre + a_WorldSpaceOffset;

        // The point is projected by hand: the view matrix and then the projection matrix give
        // normalized device coordinates from −1 to 1.
        Vector3 viewportPos = a_Camera.worldToCameraMatrix.MultiplyPoint(position);
        viewportPos = a_Camera.projectionMatrix.MultiplyPoint(viewportPos);

        // Remaps x and y from −1..1 to the 0..1 viewport range, so NDC 0 becomes 0.5. z is passed
        // through as it came out of the projection.
        viewportPos.x = (viewportPos.x + 1.0f) * 0.5f;
        viewportPos.y = (viewportPos.y + 1.0f) * 0.5f;

        return viewportPos;
    }

    void OnDestroy()
    {
        DestroyContextUI();
    }

    void OnDisable()
    {
        HideContextUI();
    }

    public virtual void ShowContextUI(UIPanel a_Panel, EContextUIMode a_Mode, BaseEditorHudScreen.EBaseMode a_BaseEditorMode)
    {
        if (m_ContextUI != null)
        {
            m_ContextUI.Show(a_Panel, this, a_BaseEditorMode);
            m_ContextUI.SetLabels(Definition.m_Level, UIDefenseValue);
        }
    }

    public virtual void HideContextUI()
    {
        if (m_ContextUI != null)
        {
            m_ContextUI.Hide();
        }
    }

    /// <summary>
    /// Destroys the UI's game object and clears the field, so later Show and Hide calls find null
    /// and do nothing.
    /// </summary>
    protected virtual void DestroyContextUI()
    {
        if (m_ContextUI != null)
        {
            Destroy(m_ContextUI.CachedGameObject);
            m_ContextUI = null;
        }
    }

    /// <summary>
    /// Hook for subclasses while the structure is dragged. The base does nothing.
    /// </summary>
    public virtual void OnMove(bool a_IsValidPosition)
    {

    }

    /// <summary>
    /// Called at the end of the public Init, after the definition and usage-specific setup are in
    /// place.
    /// </summary>
    protected virtual void OnInit(StructurePlacement a_StructurePlacement, PlayerBase.EUsage a_Usage)
    {
    }

    public void TutorialReduceHP()
    {
        m_UnitShielding.TutorialDamageStructure();

    }
}
