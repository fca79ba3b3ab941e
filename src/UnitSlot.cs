using System.Collections;
using UnityEngine;

/// <summary>
/// A place for one unit: in a mission it spawns the slot's enemy, in the base editor it shows the
/// model of the player's unit set on it. EnemyStandoffSlot marks the standoff slots.
/// </summary>
public class UnitSlot : MonoBehaviour
{
	private int m_SlotID;
	private Quaternion m_SlotRotation = Quaternion.identity;
	private bool m_HasSlotRotation;
	private AvailableUnit m_UnitInfo;
	private Unit m_SpawnedUnit;
	private GameObject m_UnitModel;

	/// <summary>Counts model requests, so a model that arrives after a newer request or a clear is dropped.</summary>
	private int m_ModelRequest;

	public int SlotID
	{
		get { return m_SlotID; }
		set { m_SlotID = value; }
	}

	/// <summary>The way the unit faces (towards the road, for base slots).</summary>
	public Quaternion SlotRotation
	{
		set
		{
			m_SlotRotation = value;
			m_HasSlotRotation = true;
		}
	}

	public bool HasUnitSet
	{
		get { return m_UnitInfo != null; }
	}

	public AvailableUnit UnitInfo
	{
		get { return m_UnitInfo; }
	}

	/// <summary>The enemy Init created; null before Init or when it failed.</summary>
	public Unit SpawnedUnit
	{
		get { return m_SpawnedUnit; }
	}

	public virtual bool IsInStandoff
	{
		get { return false; }
	}

	/// <summary>Spawns a_Unit as an enemy on this slot (a coroutine).</summary>
	public IEnumerator Init(AvailableUnit a_Unit)
	{
		m_UnitInfo = a_Unit;
		GameObject unitObject = null;
		yield return StartCoroutine(UnitCreator.CreateUnit(a_Unit, gameObject, Unit.EFaction.ENEMY, IsInStandoff, false, delegate(GameObject a_Result)
		{
			unitObject = a_Result;
		}));

		if (unitObject != null)
		{
			m_SpawnedUnit = unitObject.GetComponent<Unit>();
			if (m_HasSlotRotation)
			{
				unitObject.transform.rotation = m_SlotRotation;
			}
		}
	}

	/// <summary>Replaces the shown model with a_Unit's (base editor); a_Highlight plays its highlight animation.</summary>
	public Coroutine SpawnUnitModel(AvailableUnit a_Unit, bool a_Highlight)
	{
		return StartCoroutine(SpawnUnitModelCoroutine(a_Unit, a_Highlight));
	}

	/// <summary>Removes the shown model and the unit set on the slot.</summary>
	public void ClearUnitModel()
	{
		m_ModelRequest++;
		m_UnitInfo = null;
		DestroyModel();
	}

	/// <summary>Takes the changed stats of the unit already shown (after a fusion).</summary>
	public void UpdateUnitInfo(AvailableUnit a_Unit)
	{
		m_UnitInfo = a_Unit;
	}

	private IEnumerator SpawnUnitModelCoroutine(AvailableUnit a_Unit, bool a_Highlight)
	{
		int request = ++m_ModelRequest;
		m_UnitInfo = a_Unit;
		GameObject model = null;
		yield return StartCoroutine(UnitCreator.CreateUnitModel(a_Unit, Unit.EFaction.PLAYER, delegate(GameObject a_Result)
		{
			model = a_Result;
		}, transform.position, m_SlotRotation, PlayerBase.EUsage.EditorMode));

		if (model == null)
		{
			yield break;
		}
		if (request != m_ModelRequest)
		{
			Destroy(model);
			yield break;
		}

		DestroyModel();
		m_UnitModel = model;
		m_UnitModel.transform.parent = transform;
		if (a_Highlight)
		{
			VehicleAnimations animations = m_UnitModel.GetComponentInChildren<VehicleAnimations>();
			if (animations != null)
			{
				animations.PlayHighlightAnimation();
			}
		}
	}

	private void DestroyModel()
	{
		if (m_UnitModel != null)
		{
			Destroy(m_UnitModel);
			m_UnitModel = null;
		}
	}
}
