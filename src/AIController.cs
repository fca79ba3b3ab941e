/*
 * Picks and keeps a turret target for one unit. Two child range triggers fill a list of units
 * inside the firing band. While this unit is visible and the list has entries, a repeating
 * coroutine sorts the list with the current TargetingBehaviour and walks it for the first living,
 * targetable, visible unit that meets the behaviour's raycast requirement. The chosen unit goes to
 * the TurretManager through the Target setter, which also moves the death and untargetable
 * subscriptions onto it. Start needs the TurretManager, because the range colliders take their
 * ranges and layer from it. OnDisable stops the search and removes the range, turret and
 * visibility subscriptions.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AIController : MonoBehaviour
{
	#region Classes
	/// <summary>
	/// Wraps a collider transform that entered range and looks up its UnitShielding and Unit only
	/// when first asked. Once one of the two is found, the other is fetched from it rather than
	/// from the transform. A null result is not cached, so the lookup runs again on the next
	/// access.
	/// </summary>
	public sealed class TargetableUnit
	{
		private Transform m_ColliderTransform = null;
		private UnitShielding m_UnitShielding = null;
		private Unit m_Unit = null;

		public TargetableUnit(Transform a_Transform)
		{
			m_ColliderTransform = a_Transform;
		}

		public Transform ColliderTransform
		{
			get 
			{ 
				return m_ColliderTransform; 
			}
		}

		public UnitShielding UnitShielding
		{
			get 
			{ 
				if( m_UnitShielding == null && m_ColliderTransform != null )
				{
					if( m_Unit != null )
					{
						m_UnitShielding = m_Unit.GetComponent<UnitShielding>();
					}
					else
					{
						m_UnitShielding = m_ColliderTransform.GetUnitShielding();
					}
				}

				return m_UnitShielding; 
			}
		}

		public Unit Unit
		{
			get 
			{ 
				if( m_Unit == null && m_ColliderTransform != null )
				{
					if( m_UnitShielding != null )
					{
						m_Unit = m_UnitShielding.GetComponent<Unit>();
					}
					else
					{
						m_Unit = m_ColliderTransform.GetUnit();
					}
				}

				return m_Unit; 
			}
		}
	}
	#endregion

	#region Constants
	private const string m_MinRangeColliderName = "MinRangeCollider";
	private const string m_MaxRangeColliderName = "MaxRangeCollider";

	[SerializeField] private const int m_InitialListSize = 10;
	#endregion

	#region Variables
	/// <summary>
	/// Seconds to wait between search passes. A pass that waits on raycasts takes longer than this
	/// in total.
	/// </summary>
	[SerializeField] private float m_SearchForClosestUnitDelay = 0.33f;
	[SerializeField] private UnitShielding m_UnitShielding = null;
	protected Transform m_Transform = null;
	private RangeChecker m_MinRangeCollider = null;
	private RangeChecker m_MaxRangeCollider = null;
	protected TurretManager m_TurretManager = null;
	/// <summary>
	/// Units inside the band between min and max range. Entries are removed by range exits, by
	/// deaths, and by dead-unit pruning during a search.
	/// </summary>
	protected List<TargetableUnit> m_UnitsInRange = null;
	private TargetableUnit m_Target = null;
	/// <summary>
	/// Stops a second search coroutine from starting, and lets a running pass notice that it was
	/// stopped while it was waiting.
	/// </summary>
	private bool m_IsLookingForTarget = false;
	private bool m_IsVisible = true;
	/// <summary>
	/// How many DisableTargeting calls are still open. Targeting is enabled while this is zero or
	/// less.
	/// </summary>
	private int m_DisabledCount = 0;
	private TargetingBehaviour m_TargetingBehaviour = null;
	/// <summary>
	/// The behaviour to restore once the disable count returns to zero.
	/// </summary>
	private TargetingBehaviour m_PreviousTargetingBehaviour = null;
	#endregion

	#region Properties
	/// <summary>
	/// While targeting is disabled, reads and writes go to the saved behaviour, so a value set
	/// during a disable takes effect only when EnableTargeting restores it. Setting also drops the
	/// current target reference, so the next search pass chooses afresh.
	/// </summary>
	public TargetingBehaviour TargetingBehaviour
	{
		get { return TargetingEnabled ? m_TargetingBehaviour : m_PreviousTargetingBehaviour; }
		set
		{
			m_Target = null;

			if( TargetingEnabled )
			{
				m_TargetingBehaviour = value;
			}
			else
			{
				m_PreviousTargetingBehaviour = value;
			}
		}
	}

	public bool TargetingEnabled
	{
		get { return m_DisabledCount <= 0; }
	}

	/// <summary>
	/// Changing the target moves the death and untargetable subscriptions from the old unit to the
	/// new one, then starts or stops the turret. Assigning the same value does nothing.
	/// </summary>
	protected TargetableUnit Target
	{
		get { return m_Target; }
		set
		{
			if( m_Target != value )
			{
				if( m_Target != null )
				{
					UnitShielding unitShielding = m_Target.UnitShielding;

					if( unitShielding != null )
					{
						unitShielding.EventUnitDied -= OnUnitDied;
					}

					Unit previousUnit = m_Target.Unit;

					if( previousUnit != null )
					{
						previousUnit.EventUnitUntargetable -= TargetBecameUntargetable;
					}
				}

				if( value == null )
				{
					m_Target = null;
					m_TurretManager.Target = null;
					m_TurretManager.StopFiring();
				}
				else
				{
					m_Target = value;
					m_TurretManager.Target = m_Target;
					m_TurretManager.StartFiring();
					m_Target.UnitShielding.EventUnitDied += OnUnitDied;

					Unit unit = m_Target.Unit;

					if( unit != null )
					{
						unit.EventUnitUntargetable += TargetBecameUntargetable;
					}
				}
			}
		}
	}

	public Unit.EFaction Faction
	{
		get { return m_TurretManager.Faction; }
	}

	public float MinRange
	{
		get
		{
			// Reads 0 and ignores writes when the collider does not exist. The min collider exists
			// only if the turret had a positive minimum range at Start.
			return m_MinRangeCollider == null ? 0.0f : m_MinRangeCollider.Range;
		}
		set
		{
			if( m_MinRangeCollider != null )
			{
				m_MinRangeCollider.Range = value;
			}
		}
	}

	public float MaxRange
	{
		get
		{
			return m_MaxRangeCollider == null ? 0.0f : m_MaxRangeCollider.Range;
		}
		set
		{
			if( m_MaxRangeCollider != null )
			{
				m_MaxRangeCollider.Range = value;
			}
		}
	}
	#endregion

	#region Functions
	/// <summary>
	/// Undoes one DisableTargeting call. Example: two disables give a count of 2. The first enable
	/// leaves it at 1, still disabled. The second reaches 0 and restores the saved behaviour. An
	/// extra enable only logs a warning.
	/// </summary>
	public void EnableTargeting()
	{
		if( m_DisabledCount <= 0 )
		{
			Debug.LogWarning( "Attempting to enable unit targeting when it is already enabled" );
		}
		else
		{
			--m_DisabledCount;

			if( m_DisabledCount <= 0 )
			{
				m_TargetingBehaviour = m_PreviousTargetingBehaviour;
			}
		}
	}

	/// <summary>
	/// Only the first of nested calls saves the active behaviour and swaps in DisabledTargeting.
	/// Later calls only raise the count.
	/// </summary>
	public void DisableTargeting()
	{
		if( m_DisabledCount <= 0 )
		{
			m_DisabledCount = 1;
			m_PreviousTargetingBehaviour = m_TargetingBehaviour;
			m_TargetingBehaviour = AvailableTargetingBehaviours.Get( AvailableTargetingBehaviours.EBehaviourType.DisabledTargeting );
		}
		else
		{
			++m_DisabledCount;
		}
	}

	/// <summary>
	/// Comparison used by List.Sort, where a negative result puts A first. Identical entries are
	/// reported equal without asking the behaviour.
	/// </summary>
	private int CompareForNewTarget( TargetableUnit a_UnitA, TargetableUnit a_UnitB )
	{
		if( a_UnitA == a_UnitB )
		{
			return 0;
		}

		return m_TargetingBehaviour.Evaluate( m_Transform, Target, a_UnitA, a_UnitB );
	}

	private void OnTurretRangeChanged( float a_NewMinRange, float a_NewMaxRange )
	{
		MaxRange = a_NewMaxRange;
		MinRange = a_NewMinRange;
	}

	//*************Monobehaviour functions************//
	private void Awake()
	{
		m_UnitsInRange = new List<TargetableUnit>( m_InitialListSize );
		m_Transform = transform;
		// Subscribing to this unit's own shielding means its death clears the target.
		// m_UnitShielding must be assigned before Awake runs.
		m_UnitShielding.EventUnitDied += OnUnitDied;
	}

	private void Start()
	{
		Unit unit = m_Transform.GetUnit();

		// Falls back to a TurretManager in the children when none was assigned. One must exist,
		// because its range event, ranges and faction are used below.
		if( m_TurretManager == null )
		{
			m_TurretManager = GetComponentInChildren<TurretManager>();
		}

		m_TurretManager.TurretRangeChangedEvent += OnTurretRangeChanged;

		if( unit != null )
		{
			CheckFrustum checkFrustum = unit.VisibilityChecker;

			if( checkFrustum != null )
			{
				m_IsVisible = checkFrustum.Visible;
				checkFrustum.VisibilityChangedEvent += OnVisibilityChanged;
			}
			else
			{
				// Without a visibility checker the unit is treated as always visible, so searches
				// are never paused by visibility.
				m_IsVisible = true;
				Debug.LogWarning( "No CheckFrustum component found on unit " + unit.name + ". Assuming unit is always visible.", this );
			}
		}
		else
		{
			Debug.LogWarning( "No unit found on parent of targetingbehaviour!", this );
		}

		m_MaxRangeCollider = CreateRangeCollider( m_MaxRangeColliderName, m_TurretManager.MaxRange );
		m_MaxRangeCollider.gameObject.layer = Layers.GetRangeCheckerLayer( Faction );

		// The inner collider is created only for a positive minimum range.
		if( m_TurretManager.MinRange > 0.0f )
		{
			m_MinRangeCollider = CreateRangeCollider( m_MinRangeColliderName, m_TurretManager.MinRange );
			m_MinRangeCollider.gameObject.layer = Layers.GetRangeCheckerLayer( Faction );
		}

		RegisterRangeCollidersEvents();
	}

	private void OnVisibilityChanged( bool a_Visible )
	{
		// Becoming visible resumes searching if units are already in range. Becoming hidden stops
		// the search, which drops the target.
		m_IsVisible = a_Visible;

		if( a_Visible )
		{
			if( !m_IsLookingForTarget && m_UnitsInRange.Count > 0 )
			{
				LookForClosestTarget();
			}
		}
		else
		{
			StopLookingForClosestTarget();
		}
	}

	private void OnDisable()
	{
		StopAllCoroutines();

		if( m_MinRangeCollider != null )
		{
			m_MinRangeCollider.enterTriggerEvent -= ExitTrigger;
			m_MinRangeCollider.exitTriggerEvent -= EnterTrigger;
		}
		
		if( m_MaxRangeCollider != null )
		{
			m_MaxRangeCollider.enterTriggerEvent -= EnterTrigger;
			m_MaxRangeCollider.exitTriggerEvent -= ExitTrigger;
		}

		if( m_TurretManager != null )
		{
			m_TurretManager.TurretRangeChangedEvent -= OnTurretRangeChanged;
		}

		// Clearing the target also stops the turret firing and removes the target's event
		// subscriptions.
		Target = null;

		Unit unit = m_Transform.GetUnit();

		if( unit != null )
		{
			CheckFrustum checkFrustum = unit.VisibilityChecker;

			if( checkFrustum != null )
			{
				checkFrustum.VisibilityChangedEvent -= OnVisibilityChanged;
			}
		}
	}

	/// <summary>
	/// Each entry into the band adds a new wrapper. A search starts if none is running and this
	/// unit is visible.
	/// </summary>
	private void EnterTrigger( Transform a_Unit )
	{
		m_UnitsInRange.Add( new TargetableUnit( a_Unit ) );

		if( !m_IsLookingForTarget && m_UnitsInRange.Count > 0 && m_IsVisible )
		{
			LookForClosestTarget();
		}
	}

	/// <summary>
	/// Removes only the first wrapper for the transform. The search stops when nobody is left or
	/// this unit is hidden. The target is dropped if it is the unit that left.
	/// </summary>
	private void ExitTrigger( Transform a_Unit )
	{
		for( int i = 0; i < m_UnitsInRange.Count; i++ )
		{
			if( m_UnitsInRange[i].ColliderTransform == a_Unit )
			{
				m_UnitsInRange.RemoveAt( i );
				break;
			}
		}

		if( m_UnitsInRange.Count == 0 || !m_IsVisible )
		{
			StopLookingForClosestTarget();
		}

		if( Target != null && Target.ColliderTransform == a_Unit )
		{
			Target = null;
		}
	}
	
	/// <summary>
	/// Raised both by this unit's own shielding and by the current target's. Either way the target
	/// is cleared, and the dead unit's wrapper is removed if it is listed.
	/// </summary>
	private void OnUnitDied( UnitShielding a_UnitShielding )
	{
		Target = null;

		for( int i = 0; i < m_UnitsInRange.Count; i++ )
		{
			if( m_UnitsInRange[i].UnitShielding == a_UnitShielding )
			{
				m_UnitsInRange.RemoveAt( i );
				break;
			}
		}
	}

	private void TargetBecameUntargetable( Unit a_Unit )
	{
		Target = null;
	}

	/// <summary>
	/// Started by name so that StopCoroutine with the same name can end it.
	/// </summary>
	private void LookForClosestTarget()
	{
		if( !m_IsLookingForTarget )
		{
			m_IsLookingForTarget = true;
			StartCoroutine( "SearchClosestUnit" );
		}
	}
	
	/// <summary>
	/// When a search was running, stopping it also drops the target, which stops the turret firing.
	/// </summary>
	private void StopLookingForClosestTarget()
	{
		if( m_IsLookingForTarget )
		{
			m_IsLookingForTarget = false;
			StopCoroutine( "SearchClosestUnit" );
			Target = null;
		}
	}

	// we can't cache the targeting behaviour here because it can be overriden in cinematics (via a property)
	private IEnumerator SearchClosestUnit()
	{
		while( true )
        {
			// Re-sorts with the behaviour's Evaluate on every pass, so preferred units are tried
			// first.
			m_UnitsInRange.Sort( CompareForNewTarget );

			TargetableUnit targetedUnit = null;
			int i = 0;

			// Walks entries until one qualifies. Dead entries are removed in place, so i only
			// advances past living ones.
			while( targetedUnit == null && i < m_UnitsInRange.Count )
			{
				TargetableUnit currentUnit = m_UnitsInRange[i];
				UnitShielding currentShielding = currentUnit.UnitShielding;

				if( currentShielding.Health > 0 )
				{
					Unit unit = currentUnit.Unit;

					if( !m_TargetingBehaviour.IsUnitTargetable( unit ) )
					{
						// units are sorted according to Evaluate. If we've found a unit that is not targetable, then more likely,
						// all remaining units are not targetable either, based on the current targeting behaviour. Do not go any further.
						break;
					}

					// Units that are not visible are skipped but kept in the list.
					if( unit.Visible )
					{
						switch( m_TargetingBehaviour.GetTargetRequirement( unit ) )
						{
							case TargetingBehaviour.ETargetRequirement.None:
							{
								targetedUnit = currentUnit;
							}
							break;
							
							case TargetingBehaviour.ETargetRequirement.AvoidWorldCollision:
							{
								// Succeeds when no world geometry lies between this unit and the
								// candidate's centre. The ray is limited to the distance between
								// them.
								RaycastManager.RaycastQuery worldRaycastOrder = new RaycastManager.RaycastQuery();
								Vector3 worldRayDirection = unit.CenterOfObject - m_Transform.position;
								worldRaycastOrder.ray = new Ray( m_Transform.position, worldRayDirection );
								worldRaycastOrder.layerMask = Layers.GetWorldLayer();
								worldRaycastOrder.distance = Vector3.Distance( unit.CenterOfObject, m_Transform.position );

								yield return StartCoroutine( RaycastManager.Raycast( worldRaycastOrder ) );

								// If the search was stopped while the raycast was pending, this
								// pass ends without assigning a target.
								if( !m_IsLookingForTarget )
								{
									yield break;
								}

								if( !worldRaycastOrder.hit )
								{
									targetedUnit = currentUnit;
								}
							}
							break;
							
							case TargetingBehaviour.ETargetRequirement.LineOfSight:
							{
								// Succeeds only when the first collider hit along the ray is the
								// candidate's own collider. The ray reaches up to MaxRange on this
								// faction's line-of-sight layers.
								RaycastManager.RaycastQuery raycastOrder = new RaycastManager.RaycastQuery();
								Vector3 rayDirection = unit.CenterOfObject - m_Transform.position;
								raycastOrder.ray = new Ray( m_Transform.position, rayDirection );
								raycastOrder.layerMask = Layers.GetLineOfSightLayers( Faction );
								raycastOrder.distance = MaxRange;

								yield return StartCoroutine( RaycastManager.Raycast( raycastOrder ) );

								if( !m_IsLookingForTarget )
								{
									yield break;
								}
																
								if( raycastOrder.hit )
								{	
									if( raycastOrder.result.collider.transform.Equals( currentUnit.ColliderTransform ) )
									{
										targetedUnit = currentUnit;
									}
								}
							}
							break;

							default:
							{
								Debug.LogError( "Unknown TargetRequirement for TargetBehaviour. TargetRequirement=" + m_TargetingBehaviour.GetTargetRequirement( unit ).ToString() );
							}
							break;
						}
					}

					++i;
				}
				else
				{
					m_UnitsInRange.RemoveAt( i );
				}
			}

			// Null when nothing qualified, which clears the target and stops firing.
			Target = targetedUnit;
			
			yield return new WaitForSeconds( m_SearchForClosestUnitDelay );

			// Checked after the wait, so a search stopped during it ends instead of running
			// another pass.
			if( !m_IsLookingForTarget )
			{
				yield break;
			}
		}		
	}

	/// <summary>
	/// The inner collider is wired in reverse: entering it means the unit came too close and leaves
	/// the band, and leaving it brings the unit back. Example with ranges 5 and 20: a unit moving
	/// from 30 to 15 is added, at 3 it is removed, and back at 8 it is added again.
	/// </summary>
	private void RegisterRangeCollidersEvents()
	{
		if( m_MinRangeCollider != null )
		{
			m_MinRangeCollider.enterTriggerEvent += ExitTrigger;
			m_MinRangeCollider.exitTriggerEvent += EnterTrigger;
		}
		
		if( m_MaxRangeCollider != null )
		{
			m_MaxRangeCollider.enterTriggerEvent += EnterTrigger;
			m_MaxRangeCollider.exitTriggerEvent += ExitTrigger;
		}
	}
	
	/// <summary>
	/// Creates a child object at this unit's position holding a RangeChecker. Init runs before
	/// Range is set.
	/// </summary>
	private RangeChecker CreateRangeCollider( string a_Name, float a_Range )
	{
		GameObject gameObject = new GameObject( a_Name );
		gameObject.transform.parent = m_Transform;
		gameObject.transform.position = m_Transform.position;

		RangeChecker collider = gameObject.AddComponent<RangeChecker>();
		collider.Init();
		collider.Range = a_Range;

		return collider;
	}
	#endregion
}
