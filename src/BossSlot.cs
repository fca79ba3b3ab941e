/*
 * Spawns a boss at this slot once, as a coroutine, and keeps its Unit. Init waits on
 * UnitCreator.CreateBoss, stores the result, then hands the BossManager to a_Finished; a second
 * call logs an error and passes null.
 */
using UnityEngine;
using System.Collections;

public class BossSlot : MonoBehaviour {

    public Unit SpawnedUnit { get { return m_SpawnedUnit; } }
    bool m_Initialised = false;
    Unit m_SpawnedUnit = null;

    public IEnumerator Init(GameData.BossEventStage a_BossEventStage, MinionSpawner[] a_MinionSpawners, System.Action<BossManager> a_Finished)
    {
        BossManager result = null;

        if (!m_Initialised)
        {
            m_Initialised = true;

            yield return StartCoroutine(UnitCreator.CreateBoss(a_BossEventStage, a_MinionSpawners, gameObject, (a_Result) =>
                {
                    result = a_Result;
                }));

            m_SpawnedUnit = result.GetComponent<Unit>();
        }
        else
        {
            Debug.LogError("You can only call Init on slots once!", this);
        }

        a_Finished(result);
    }
}
