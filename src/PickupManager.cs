/*
 * Chooses which units drop a powerup on death and spawns pickups from an object pool. For missions
 * other than PvP, the unit-slot Init clamps the serialized fractions and picks a random number of
 * dropping units between them. It sorts the slots by SlotID, splits them into that many
 * consecutive windows and takes one random unit from each window, spreading drops across the
 * slots. OnUnitDied spawns a pickup when the dying object was picked or the tutorial flag is set.
 * The BossManager Init instead subscribes to minion deaths, and each death rolls against the
 * manager's drop rate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class PickupManager : MonoBehaviour
{
    /// <summary>
    /// When set, the next OnUnitDied spawns a pickup even for a unit that was not picked, then
    /// clears the flag.
    /// </summary>
    public bool IsTutorialFirstPickup { private get; set; }

    [SerializeField]
    private float m_MinNumberOfPowerupsNormalized = 0.1f;
    [SerializeField]
    private float m_MaxNumberOfPowerupsNormalized = 1.0f;

    public GameObject m_PowerupPrefab;

    private GameObject[] m_PowerupDroppingUnits = null;
    private BossManager m_BossManager = null;

    private GameObject m_TutorialPickupObject = null;

    void OnDestroy()
    {
        RemoveTutorialAnimateComponent();
    }

    public void Init(BossManager a_BossManager)
    {
        m_BossManager = a_BossManager;
        m_BossManager.OnMinionDied += OnBossMinionDied;
    }

    public void Init(List<UnitSlot> a_UnitSlots)
    {
        // PvP skips the calculation, so m_PowerupDroppingUnits stays null and only the tutorial
        // flag can spawn a pickup in OnUnitDied.
        if (MissionLoader.CurrentMission.MissionType != GameData.EMissionType.PVP)
        {
            float currentMin = m_MinNumberOfPowerupsNormalized; ;
            m_MinNumberOfPowerupsNormalized = Mathf.Clamp01(m_MinNumberOfPowerupsNormalized);
            float currentMax = m_MaxNumberOfPowerupsNormalized;
            m_MaxNumberOfPowerupsNormalized = Mathf.Clamp(m_MaxNumberOfPowerupsNormalized, 
                m_MinNumberOfPowerupsNormalized, 1.0f);

            if(currentMin != m_MinNumberOfPowerupsNormalized || currentMax != m_MaxNumberOfPowerupsNormalized)
            {
                Debug.LogWarning("Incorrect powerup spawning values in pickupmanager!", this);
            }

            CalculatePowerupDrops(a_UnitSlots);
        }
    }

    private void CalculatePowerupDrops(List<UnitSlot> a_SpawnedUnitSlots)
    {
        int allUnitsCount = a_SpawnedUnitSlots.Count;

        if (allUnitsCount > 0)
        {
            int minCount = Mathf.RoundToInt(m_MinNumberOfPowerupsNormalized * allUnitsCount);
            if (minCount < 1)
            {
                // At least one unit always drops, even when the fraction rounds to zero.
                minCount = 1;
            }
            int maxCount = Mathf.RoundToInt(m_MaxNumberOfPowerupsNormalized * allUnitsCount);
            // Example: 10 slots with min 0.1 and max 0.5 give minCount 1 and maxCount 5, both
            // within 1..10.
            maxCount = Mathf.Clamp(maxCount, minCount, allUnitsCount);

            // Sorting makes the windows follow slot order; it reorders the caller's list in place.
            a_SpawnedUnitSlots.Sort(SortUnitSlots);

            int powerupDroppingUnitCount = UnityEngine.Random.Range(minCount, maxCount + 1);
            int minUnitsPerRegion = allUnitsCount / powerupDroppingUnitCount;
            int maxUnitsPerRegion = minUnitsPerRegion + 1;
            int unassignedUnits = allUnitsCount % powerupDroppingUnitCount;
            // Example: 10 units and 3 droppers give windows of 3 with 10 % 3 = 1 unit left over,
            // so one randomly chosen window grows to 4 and the sizes sum to 10.
            bool[] normalRegion = CreateArrayWithNRandomTrue(powerupDroppingUnitCount, unassignedUnits);
            m_PowerupDroppingUnits = new GameObject[powerupDroppingUnitCount];

            int currentOffset = 0;
            for (int i = 0; i < powerupDroppingUnitCount; ++i)
            {
                int currentUnitWindowSize = normalRegion[i] ? maxUnitsPerRegion : minUnitsPerRegion;
                // The upper bound is excluded, so the pick stays inside the current window.
                int randomChosenUnitInWindow = UnityEngine.Random.Range(0, currentUnitWindowSize);
                UnitSlot slot = a_SpawnedUnitSlots[currentOffset + randomChosenUnitInWindow];

                // A slot with no spawned unit leaves a null entry, and that window then drops
                // nothing.
                if (slot.SpawnedUnit)
                    m_PowerupDroppingUnits[i] = slot.SpawnedUnit.gameObject;

                currentOffset += currentUnitWindowSize;
            }
        }
        else
        {
            Debug.LogError("Pickups not working; no unit slots found!");
        }
    }

    /// <summary>
    /// Returns numTrue distinct random indices set to true without retries. Each pick draws from
    /// the unused prefix of indexes, then overwrites the drawn slot with the last unused entry and
    /// shrinks the prefix. Example: with size 4 and picks at index 1 then index 0, the first pick
    /// marks 1 and copies 3 into slot 1, and the second marks 0.
    /// </summary>
    private static bool[] CreateArrayWithNRandomTrue(int arraySize, int numTrue)
    {
        bool[] result = new bool[arraySize];

        if (numTrue == 0)
        {
            return result;
        }

        int[] indexes = new int[arraySize];
        
        for (int i = 0; i < arraySize; i++)
        {
            indexes[i] = i;
        }

        int lastAvailableIndex = arraySize;

        for (int i = 0; i < numTrue; ++i)
        {
            int index = UnityEngine.Random.Range(0, lastAvailableIndex);

            result[indexes[index]] = true;

            indexes[index] = indexes[--lastAvailableIndex];
        }

        return result;
    }

    private void OnBossMinionDied(UnitShielding a_UnitShielding)
    {
        // A rate of zero or below never drops; Random.value lies in 0..1 inclusive, so a rate of 1
        // always drops.
        if (m_BossManager.PickupDropRate > 0.0f && UnityEngine.Random.value <= m_BossManager.PickupDropRate)
        {
            SpawnPickup(m_PowerupPrefab, a_UnitShielding.Transform.position, a_UnitShielding.Unit);
        }
    }

    public void OnUnitDied(UnitShielding a_UnitShielding)
    {
        GameObject dyingUnit = a_UnitShielding.GameObject;
        bool shouldSpawnPickup = false;

        if (m_PowerupDroppingUnits != null)
        {
            for (int i = 0; i < m_PowerupDroppingUnits.Length; ++i)
            {
                if (m_PowerupDroppingUnits[i] == dyingUnit)
                {
                    shouldSpawnPickup = true;
                    break;
                }
            }
        }

        if (shouldSpawnPickup || IsTutorialFirstPickup)
        {
            // If the pool yields nothing this is null, and the tutorial branch below still clears
            // the flag.
            GameObject pickupObject = SpawnPickup(m_PowerupPrefab, dyingUnit.transform.position, a_UnitShielding.GetUnit());

            // Tutorial: only the first pickup keeps animating while paused.
            if(IsTutorialFirstPickup)
            {
                if(pickupObject != null)
                {
                    pickupObject.AddComponent<TutorialAnimateWhilePaused>();
                }

                m_TutorialPickupObject = pickupObject;
                IsTutorialFirstPickup = false;
            }
        }
    }

    private GameObject SpawnPickup(GameObject a_Prefab, Vector3 a_Position, Unit a_DroppingUnit)
    {
        GameObject retVal = null;

        VGPoolableObject poolableObject;

        // Pool failures are logged as warnings and give a null result instead of an exception.
        if (ObjectPoolManager.GetObject(a_Prefab, out poolableObject, true))
        {
            if (poolableObject != null)
            {
                // The pooled object for this prefab must be a PickupBase, or the cast throws.
                PickupBase powerupPickup = (PickupBase)poolableObject;
                powerupPickup.Spawn(a_Position, a_DroppingUnit);

                retVal = powerupPickup.gameObject;
            }
            else
            {
                Debug.LogWarning("Retrieved poolable object, but was null!");
            }
        }
        else
        {
            Debug.LogWarning("Couldn't retrieve poolable object for pickup!");
        }

        return retVal;
    }

    private int SortUnitSlots(UnitSlot unitA, UnitSlot unitB)
    {
        // Subtracting the IDs sorts slots by ascending SlotID.
        return unitA.SlotID - unitB.SlotID;
    }

    #region Tutorial Helpers

    /// <summary>
    /// Also called from OnDestroy. It removes only the helper component and leaves the pickup
    /// object in place.
    /// </summary>
    public void RemoveTutorialAnimateComponent()
    {
        if (m_TutorialPickupObject != null)
        {
            TutorialAnimateWhilePaused tutorialAnimComponent = m_TutorialPickupObject.GetComponent<TutorialAnimateWhilePaused>();

            if (tutorialAnimComponent != null)
            {
                UnityEngine.Object.Destroy(tutorialAnimComponent);
            }

            m_TutorialPickupObject = null;
        }
    }

    #endregion
}
