/*
 * Turns raw touch and mouse input into gameplay events. Each frame Update first offers Escape to
 * the BackPressed handlers, then, while enabled, sorts the input into touch, pinch or GUI and
 * either continues the current interaction or ends it and starts a new one. A touch starts with a
 * raycast that decides what was hit and stores it in shared fields; later updates run a hold timer
 * and drag check, and the finish raises a tap if neither happened. The kind-specific events read
 * the item kind, unit, drag object and ray stored when the touch started.
 */
using UnityEngine;


public sealed class InputManager : MonoBehaviour
{
	public const int InputRaycastRange = 200;
	/// <summary>
	/// Seconds a touch must last before held events fire; the hold timer adds Time.deltaTime each
	/// update, so at 60 frames per second this takes about 15 frames.
	/// </summary>
	private const float m_TouchDuration = 0.25f;
	/// <summary>
	/// Compared with the squared screen distance from the tap start, so no square root is needed:
	/// 900 is 30 squared, and moving more than 30 pixels starts a drag.
	/// </summary>
	private const float m_TapThresholdSqr = 900.0f; // 30 pixels

	/// <summary>
	/// A BackPressed handler returns true to consume the key; Update calls the handlers in order
	/// and stops at the first that returns true.
	/// </summary>
	public delegate bool HandleInputDelegate();
	#region 	Events

	public event System.Action<Ray, Vector3, Vector2> WorldTouched;

	public event System.Action<Ray, Vector3, Vector2> WorldTouchUpdate;

	public event System.Action WorldDragStart;

	public event System.Action WorldHeld;

	public event System.Action WorldTouchFinished;

	public event System.Action<Unit, Ray, Vector3>	UnitTouched;
	
	public event System.Action<Unit, Ray, Vector3>	UnitTapped;
	
	public event System.Action<Unit, Ray, Vector3>	UnitHeld;
	
	public event System.Action<Unit> UnitDragStart;
	
	public event System.Action UnitTouchFinished;
	
	public event System.Action<Unit> UnitSwiped;
	
	public event System.Action BeginSwipe;
	public event System.Action EndSwipe;
	
	public event System.Action GroundTouched;
	
	public event System.Action GroundTapped;
	
	public event System.Action GroundHeld;
	
	public event System.Action GroundTouchFinished;
	
	public event System.Action<DraggableObject> PickupTouched;

	public event System.Action<DraggableObject> PickupTapped;
	
	public event System.Action<DraggableObject> PickupHeld;
	
	public event System.Action<DraggableObject> PickupTouchFinished;
	
	public event System.Action GUITouched;
	
	public event System.Action GUITouchFinished;
	
	public event System.Action<Vector3,Vector3> PinchStart;
	
	public event System.Action<Vector3,Vector3> PinchUpdate;
	
	public event System.Action PinchFinished;

	public event HandleInputDelegate BackPressed;

	#endregion

	#region Enums

	/// <summary>
	/// What the first raycast hit was sorted into when the touch began; None when nothing was hit
	/// or the hit object lacked the expected component.
	/// </summary>
	private enum EItemKind
	{
		Unit,
		Ground,
		InGameGUI,
		Pickup,
		None
	}

	/// <summary>
	/// GUI means the interaction began over the UI camera; it lasts until every finger and the
	/// mouse button are released.
	/// </summary>
	private enum ETrackingInputKind
	{
		None,
		Touch,
		Pinch,
		GUI,
	}

	#endregion

	#region Properties

	public DraggableObject DragObject
	{
		get
		{
			return m_DragObject;
		}
	}

	public bool IsEnabled
	{
		get
		{
			return m_Enabled;
		}
	}

	public bool EnablePinch
	{
		get
		{
			return m_EnablePinch;
		}
		set
		{
			m_EnablePinch = value;
		}
	}

	private float TouchDuration
	{
		get
		{
			return m_TouchDuration;
		}
	}

	#endregion

	#region	Attributes

	[SerializeField]
	private LayerMask	m_GUILayer;
	[SerializeField]
	private LayerMask	m_ClickableLayers;
	/// <summary>
	/// Read by every Raise method to choose its kind-specific event, and reset to None when a touch
	/// finishes or input is disabled.
	/// </summary>
	private EItemKind   m_TouchedItemKind = EItemKind.None;
	
	// drag and drop
	private DraggableObject m_DragObject;
	// touch events
	private Unit		m_CurrentTouchedUnit;
	private Ray			m_CurrentTouchedItemRay;
	private Vector3		m_CurrentTouchedItemHitPoint;
	private InWorldButton m_CurrentTouchedInWorldButton;
	/// <summary>
	/// Negative means the timer is stopped; zero or more means it is running since the touch began.
	/// Hold, drag, finish and cancellation set it to -1, so a tap is only raised while it still
	/// runs.
	/// </summary>
	private float		m_CurrentHoldTimer = -1;
	// activity tracking
	private bool		m_Enabled;
	
	/// <summary>
	/// Set at touch start for every kind except pickups and player units, and cleared when the
	/// touch ends.
	/// </summary>
	private bool		m_IsSwiping;
	/// <summary>
	/// True only between StartActionTouch and EndActionTouch, so update and finish events never
	/// fire for a touch that began over the GUI.
	/// </summary>
	private bool		m_IsWorldTouch;
	/// <summary>
	/// Set only when a pinch began with neither finger over the GUI; without it no pinch update or
	/// finish events are raised.
	/// </summary>
	private bool		m_IsWorldPinch;
	private bool		m_EnablePinch = true;
	private Vector3		m_TapStartPosition;
	// touch data
	private ETrackingInputKind m_CurrentInputKind;
	private TouchTrackingData m_TrackingTouch;
	private PinchTrackingData m_TrackingPinch;

	#endregion

	public void				Awake()
	{
		m_TrackingTouch = new TouchTrackingData ();
		m_TrackingPinch = new PinchTrackingData ();
	}

	/// <summary>
	/// Disabling cancels an active drag, then clears all tracking state without raising finish
	/// events. Because the input kind becomes None, input still held after re-enabling starts a
	/// fresh interaction.
	/// </summary>
	public void 			SetEnabled(bool a_Enabled)
	{
		m_Enabled = a_Enabled;
		if( a_Enabled == false )
		{
			if( m_DragObject )
			{
				m_DragObject.OnDragCancelled();
				m_DragObject = null;
			}
			m_IsSwiping = false;
			m_IsWorldTouch = false;
			m_IsWorldPinch = false;
			m_CurrentHoldTimer = -1;
			m_CurrentTouchedUnit = null;
			m_TouchedItemKind = EItemKind.None;
			m_CurrentInputKind = ETrackingInputKind.None;
		}
	}

	#region	Input Tracking

	// decides about which type of input is currently contained within Input.touches (or the mouse)
	private ETrackingInputKind	DetermineTrackingInput(bool a_IsPinchingAllowed)
	{
		// Two or more touches give Pinch only when pinching is allowed; otherwise they count as a
		// single Touch. The left mouse button is used only when there are no touches at all.
		ETrackingInputKind ResultKind = ETrackingInputKind.None;
		int TouchCount = Input.touchCount;

		// pinching
		if( a_IsPinchingAllowed && TouchCount > 1 )
		{
			ResultKind = ETrackingInputKind.Pinch;
		}
		// regular (single finger) touch
		else if( TouchCount > 0 )
		{
			ResultKind = ETrackingInputKind.Touch;
		}

		if( ResultKind == ETrackingInputKind.None
		&&	Input.GetMouseButton(0) )
		{
			ResultKind = ETrackingInputKind.Touch;
		}

		return ResultKind;
	}

	void Update()
	{
		//Back Button
		if (Input.GetKeyDown (KeyCode.Escape) && BackPressed!=null) {
			// The handler list is walked by hand because invoking a multicast delegate directly
			// would only return the last handler's result.
			System.Delegate[] handlers = BackPressed.GetInvocationList();
			foreach(HandleInputDelegate handler in handlers)
			{
				if(handler()){
					break;	
				}
			}
		}

		if( m_Enabled )
		{
			ETrackingInputKind InputKind = DetermineTrackingInput( m_EnablePinch );
			// True when this frame's kind matches the previous one; the switch below can still
			// clear it when tracking is lost.
			bool IsContinued = m_CurrentInputKind == InputKind;

			// finish up last interaction if necessary
			switch(m_CurrentInputKind)
			{
				case ETrackingInputKind.Touch:
				{
					// UpdateTracking fails when the tracked finger lifted even if another finger
					// is down; the touch then ends and a new one starts in this same frame.
					if( IsContinued && m_TrackingTouch.UpdateTracking() )
					{
						UpdateActionTouch( m_TrackingTouch );
					}
					else
					{
						// When a second finger turns a touch into a pinch, the touch ends as a
						// cancellation, so no tap is raised.
						EndActionTouch(InputKind == ETrackingInputKind.Pinch);
						IsContinued = false;
					}
					break;
				}
				case ETrackingInputKind.Pinch:
				{
					if( IsContinued && m_TrackingPinch.UpdateTracking() )
					{
						UpdateActionPinch( m_TrackingPinch );
					}
					else
					{
						EndActionPinch();
						IsContinued = false;
					}
					break;
				}
				case ETrackingInputKind.GUI:
				{
					// The GUI interaction continues through any touch or pinch changes and only
					// ends when all input is released.
					if( InputKind == ETrackingInputKind.None )
					{
						FinishGUITouch();
					}
					else
					{
						InputKind = ETrackingInputKind.GUI;
						IsContinued = true;
					}
					break;
				}
			}

			// if no tracking start a new interaction
			if( IsContinued == false )
			{
				// When the new kind is None nothing starts, and the current kind simply becomes
				// None.
				switch( InputKind )
				{
					case ETrackingInputKind.Touch:
					{
						m_TrackingTouch.StartTracking();
						if( IsGUIBelow(m_TrackingTouch.Position) )
						{
							InputKind = ETrackingInputKind.GUI;
							StartGUITouch();
						}
						else
						{
							// m_CurrentInputKind is not yet updated here, so this is true when a
							// pinch just ended and a finger remains; that touch only raycasts
							// against the ground layer.
							StartActionTouch( m_TrackingTouch, m_CurrentInputKind == ETrackingInputKind.Pinch );
						}
						break;
					}						
					case ETrackingInputKind.Pinch:
					{
						m_TrackingPinch.StartTracking();
						if( IsGUIBelowPinch(m_TrackingPinch) )
						{
							InputKind = ETrackingInputKind.GUI;
							StartGUITouch();
						}
						else
						{
							StartActionPinch( m_TrackingPinch );
						}
						break;
					}
				}
				// The stored kind is set only when a new interaction starts, so a continuing
				// interaction keeps its kind.
				m_CurrentInputKind = InputKind;
			}
		}
	}

	#endregion

	#region Input Handlers

	/// <summary>
	/// Physics.Raycast reports the closest hit, so only the nearest collider on the chosen layers
	/// decides the item kind.
	/// </summary>
	private void	StartActionTouch( TouchTrackingData a_TrackingData, bool a_IsContinuation )
	{
		m_IsSwiping = true;
		m_IsWorldTouch = true;
		
		EItemKind ItemKind = EItemKind.None;
		RaycastHit Hit;
		Ray WorldRay = Camera.main.ScreenPointToRay( a_TrackingData.Position );
		int layerMask = (a_IsContinuation)?(1 << Layers.GetLayer(Layers.LayerName.ground)):m_ClickableLayers.value;
		if( Physics.Raycast( WorldRay, out Hit, InputRaycastRange, layerMask ) )
		{
			// something was touched, check first collider
			Collider FirstCollider = Hit.collider;
			int Layer = FirstCollider.gameObject.layer;
			if( Layer == Layers.GetLayer(Layers.LayerName.pickups) )
			{
				m_DragObject = FirstCollider.GetComponent<DraggableObject>();
				if( m_DragObject != null )
				{
					ItemKind = EItemKind.Pickup;
					m_IsSwiping = false;
				}
			}
			else if( Layer == Layers.GetLayer(Layers.LayerName.playerTouchCollision) || Layer == Layers.GetLayer(Layers.LayerName.enemyTouchCollision) )
			{
				// Touches on enemy units keep swiping enabled; touches on player units turn it
				// off.
				m_IsSwiping = Layer == Layers.GetLayer(Layers.LayerName.enemyTouchCollision);
				m_CurrentTouchedUnit = FirstCollider.GetUnit();
				if( m_CurrentTouchedUnit != null )
				{
					ItemKind = EItemKind.Unit;
				}
			}
			else if( Layer == Layers.GetLayer(Layers.LayerName.InGameGUI) )
			{
				m_CurrentTouchedInWorldButton = FirstCollider.GetComponent<InWorldButton>();
				if( m_CurrentTouchedInWorldButton != null)
				{
					ItemKind = EItemKind.InGameGUI;
				}
			}
			else if( Layer == Layers.GetLayer(Layers.LayerName.ground) )
			{
				ItemKind = EItemKind.Ground;
			}
		}
		// call touched events
		StartTouch(ItemKind, WorldRay, Hit, a_TrackingData);

		// StartTouch has already run here; when the raycast missed, Hit keeps its default value,
		// so the stored hit point is Vector3.zero and only WorldTouched fires.
		if( m_IsSwiping )
		{
			RaiseSwipeBeginEvent();
		}
	}

	/// <summary>
	/// The hold timer and drag check run even when the ray hits nothing; update events and swipe
	/// checks need a hit on the clickable layers, including for touches that began as a
	/// continuation.
	/// </summary>
	private void	UpdateActionTouch( TouchTrackingData a_TrackingData )
	{
		if( m_IsWorldTouch )
		{
			UpdateTouch(a_TrackingData);
			
			RaycastHit Hit;
			Ray WorldRay = Camera.main.ScreenPointToRay( a_TrackingData.Position );
			if( Physics.Raycast(WorldRay, out Hit, InputRaycastRange, m_ClickableLayers.value) )
			{
				// call update events
				RaiseUpdateEvents( WorldRay, Hit.point, a_TrackingData );
				if( m_IsSwiping )
				{
					OnSwiping(Hit);
				}
			}
		}
	}

	/// <summary>
	/// EndSwipe is raised before the touch-finished events, and each flag is cleared after its
	/// events so this runs at most once per touch.
	/// </summary>
	private void	EndActionTouch( bool a_IsCancellation )
	{
		if( m_IsSwiping )
		{
			if( EndSwipe != null )
			{
				EndSwipe();
			}
			m_IsSwiping = false;
				
		}
		if( m_IsWorldTouch )
		{
			// call touchFinished events
			FinishTouch(a_IsCancellation);
			m_IsWorldTouch = false;
		}
	}

	private bool	IsGUIBelowPinch( PinchTrackingData a_TrackingData )
	{
		return IsGUIBelow( a_TrackingData.Position1 ) || IsGUIBelow( a_TrackingData.Position2 );
	}
	
	private void	StartActionPinch( PinchTrackingData a_TrackingData )
	{
		// If either finger is over the GUI, no pinch events fire for the whole pinch, because
		// m_IsWorldPinch stays false.
		if( IsGUIBelowPinch( a_TrackingData ) == false )
		{
			m_IsWorldPinch = true;
			if( PinchStart != null )
			{
				PinchStart( a_TrackingData.Position1, a_TrackingData.Position2 );
			}
		}
	}

	private void	UpdateActionPinch( PinchTrackingData a_TrackingData )
	{
		if( m_IsWorldPinch && PinchUpdate != null )
		{
			PinchUpdate( a_TrackingData.Position1, a_TrackingData.Position2 );
		}
	}

	private void	EndActionPinch()
	{
		if( m_IsWorldPinch )
		{
			if( PinchFinished != null )
			{
				PinchFinished();
			}
			m_IsWorldPinch = false;
		}
	}

	private void 	StartGUITouch()
	{
		if (GUITouched != null) {
			GUITouched();
		}
	}

	private void 	FinishGUITouch()
	{
		if (GUITouchFinished != null) {
			GUITouchFinished();
		}
	}

	/// <summary>
	/// Records the state that the Raise methods read and starts the hold timer at zero before
	/// raising the touched events.
	/// </summary>
	private void 	StartTouch(EItemKind a_ItemKind, Ray a_Ray, RaycastHit a_Hit, TouchTrackingData a_TrackingData)
	{
		m_TouchedItemKind = a_ItemKind;
		m_CurrentTouchedItemRay = a_Ray;
		m_CurrentTouchedItemHitPoint = a_Hit.point;
		m_CurrentHoldTimer = 0.0f;
		m_TapStartPosition = a_TrackingData.Position;

		RaiseTouchedEvents(a_TrackingData);
	}

	private void 	UpdateTouch(TouchTrackingData a_TrackingData)
	{
		// In the frame the timer reaches TouchDuration, the drag check below still runs, so both
		// held and drag start can fire together.
		if (m_CurrentHoldTimer >= 0.0f)	// only while the timer runs, i.e. not after a hold or drag has happened
		{
			m_CurrentHoldTimer += Time.deltaTime;	// per update iteration add the time elapsed since last call

			// if timer is greater than touch duration, send hold event
			if (m_CurrentHoldTimer >= TouchDuration)
			{
				RaiseHeldEvents();
				m_CurrentHoldTimer = -1.0f;
			}
			// if finger is moves reset timer and call dragstart event
			if ((m_TapStartPosition - (Vector3)a_TrackingData.Position).sqrMagnitude > m_TapThresholdSqr)
			{
				// The start position came from a Vector2, so its z is zero and only screen x and y
				// count in the distance.
				RaiseDragStartEvents();
				m_CurrentHoldTimer = -1.0f;
			}
		}
	}

	private void 	FinishTouch(bool a_IsCancellation)
	{
		// if timer not expired yet, touch finished -> send tapped event
		if (m_CurrentHoldTimer >= 0.0f)
		{
			// The tap fires only if the timer still runs, meaning no hold or drag happened and the
			// touch was not cancelled by a pinch; finished events fire in every case.
			if( a_IsCancellation == false )
			{
				RaiseTappedEvents();
			}
			m_CurrentHoldTimer = -1.0f;
		}

		RaiseTouchFinishedEvents();
		m_CurrentTouchedUnit = null;
		m_DragObject = null;
		m_TouchedItemKind = EItemKind.None;
	}

	#endregion

	#region Input Events

	private void	OnSwiping(RaycastHit a_Hit)
	{
		// swipes are only allowed on enemies
		bool IsEnemy = a_Hit.collider.gameObject.layer == Layers.GetLayer(Layers.LayerName.enemyTouchCollision);
		// The check uses the collider hit this frame, not the touched unit, so UnitSwiped fires
		// for each update frame the ray is over any enemy.
		if( IsEnemy )
		{
			Unit TouchedUnit = TransformExtensions.GetComponentInParent<Unit>(a_Hit.collider.transform);
			if( UnitSwiped != null && TouchedUnit != null )
			{
				UnitSwiped( TouchedUnit );
			}
		}
	}
	#endregion

	#region helpers

	/// <summary>
	/// The hit details are discarded; only whether the UI camera raycast reports a hit is used.
	/// </summary>
	private bool 	IsGUIBelow(Vector2 a_Postion)
	{
		RaycastHit Hit = new RaycastHit();
		return UICamera.Raycast(a_Postion, ref Hit);
	}

	#endregion


	#region Event raisers

	private void	RaiseSwipeBeginEvent()
	{
		if( BeginSwipe != null )
		{
			BeginSwipe();
		}
	}

	/// <summary>
	/// WorldTouched fires for every touch start before the kind-specific event; InGameGUI and None
	/// have no kind-specific touched event.
	/// </summary>
	private void 	RaiseTouchedEvents(TouchTrackingData a_TrackingData)
	{
		if (WorldTouched != null) {
			WorldTouched(m_CurrentTouchedItemRay, m_CurrentTouchedItemHitPoint, a_TrackingData.Position);
		}

		switch (m_TouchedItemKind) {
			case EItemKind.Unit:
				if (UnitTouched != null) {
					UnitTouched(m_CurrentTouchedUnit, m_CurrentTouchedItemRay, m_CurrentTouchedItemHitPoint);
				}
				break;
			case EItemKind.Ground:
				if(GroundTouched != null){
					GroundTouched();
				}
				break;			
			case EItemKind.Pickup:
				if (PickupTouched != null) {
					PickupTouched(m_DragObject);
				}
				break;
		}
	}

	/// <summary>
	/// In-world buttons are clicked directly rather than through an event, and only on a tap, never
	/// on touch or hold.
	/// </summary>
	private void 	RaiseTappedEvents()
	{
		switch (m_TouchedItemKind) {
			case EItemKind.Unit:
				if (UnitTapped != null) {
					UnitTapped(m_CurrentTouchedUnit, m_CurrentTouchedItemRay, m_CurrentTouchedItemHitPoint);
				}
				break;
			case EItemKind.Ground:
				if(GroundTapped != null){
					GroundTapped();
				}
				break;
			case EItemKind.InGameGUI:
				if(m_CurrentTouchedInWorldButton != null)
				{
					m_CurrentTouchedInWorldButton.OnClicked();
				}
				break;
			case EItemKind.Pickup:
				if (PickupTapped != null) {
					PickupTapped(m_DragObject);
				}
				break;
		}
	}

	/// <summary>
	/// The kind-specific held event fires first, then WorldHeld.
	/// </summary>
	private void 	RaiseHeldEvents()
	{
		switch (m_TouchedItemKind) {
			case EItemKind.Unit:
				if (UnitHeld != null) {
					UnitHeld(m_CurrentTouchedUnit, m_CurrentTouchedItemRay, m_CurrentTouchedItemHitPoint);
				}
				break;
			case EItemKind.Ground:
				if(GroundHeld != null){
					GroundHeld();
				}
				break;
			case EItemKind.Pickup:
				if (PickupHeld != null) {
					PickupHeld(m_DragObject);
				}
				break;
		}
		if (WorldHeld != null) {
			WorldHeld();
		}
	}

	/// <summary>
	/// Only units have a kind-specific drag start event; WorldDragStart fires for every kind.
	/// </summary>
	private void 	RaiseDragStartEvents()
	{
		switch (m_TouchedItemKind) {
			case EItemKind.Unit:
				if (UnitDragStart != null) {
					UnitDragStart(m_CurrentTouchedUnit);
				}
				break;
		}
		if (WorldDragStart != null) {
			WorldDragStart();
		}
	}

	private void	RaiseTouchFinishedEvents()
	{
		switch (m_TouchedItemKind) {
			case EItemKind.Unit:
				if (UnitTouchFinished != null) {
					UnitTouchFinished();
				}
				break;
			case EItemKind.Ground:
				if(GroundTouchFinished != null){
					GroundTouchFinished();
				}
				break;
			case EItemKind.Pickup:
				if (PickupTouchFinished != null) {
					PickupTouchFinished(m_DragObject);
				}
				break;
		}
		if (WorldTouchFinished != null){
			WorldTouchFinished();
		}
	}

	/// <summary>
	/// Passes both the world hit point from this frame's raycast and the screen position of the
	/// tracked finger.
	/// </summary>
	private void	RaiseUpdateEvents(Ray a_Ray, Vector3 a_Position, TouchTrackingData a_TrackingData)
	{
		if (WorldTouchUpdate != null) {
			WorldTouchUpdate(a_Ray, a_Position, a_TrackingData.Position);
		}
	}

	#endregion


	/// <summary>
	/// Because of the Conditional attribute, calls to this method are removed unless the
	/// DEBUG_OUTPUT symbol is defined.
	/// </summary>
	[System.Diagnostics.Conditional("DEBUG_OUTPUT")]
	private void DebugMessage(string a_Message)
	{
		Debug.Log(a_Message);
	}
}
