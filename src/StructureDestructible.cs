/*
 * Structure that can be shown locked. SetVisuals(Locked) puts the locked prefab under it and hides
 * the main model, and Unlocked switches the two back. ExecuteUnlockingAnimation spawns a pooled
 * collapsing explosion, then plays the locked prefab's AnimationSequence and swaps the models when
 * it completes, or swaps them at once if there is no sequence. The context UI shows the cost for
 * the structure's district instead of level and defence, and tints the label when the player has
 * too few credits.
 */
using UnityEngine;

public class StructureDestructible : Structure
{
    public enum EVisuals
    {
        Locked,
        Unlocked
    }

    [SerializeField]
    GameObject      m_LockedPrefab;

    GameObject      m_LockedNode;

    /// <summary>
    /// Found in the locked prefab's children when SetVisuals(Locked) runs, and stays null
    /// otherwise.
    /// </summary>
    AnimationSequence m_UnlockingAnimation;

    [SerializeField]
    GameObject      m_DestructibleExplosion;

    [SerializeField]
    GameObject      m_CollapsingExplosion;

    public bool HasLockedVisuals { get { return m_LockedPrefab != null; } }

    public void SetVisuals(EVisuals a_Visuals)
    {
        switch (a_Visuals)
        {
            case EVisuals.Locked:
                if (m_LockedPrefab != null)
                {
                    m_LockedNode = (GameObject)Instantiate(m_LockedPrefab);
                    m_LockedNode.transform.parent = transform;
                    m_LockedNode.transform.localPosition = Vector3.zero;

                    m_UnlockingAnimation = m_LockedNode.GetComponentInChildren<AnimationSequence>();

                    Model.SetActive(false);
                }
                break;

            case EVisuals.Unlocked:
                if (m_LockedNode != null)
                {
                    m_LockedNode.SetActive(false);
                }
                Model.SetActive(true);
                break;
        }
    }

    public void ExecuteUnlockingAnimation()
    {
        SpawnCollapsingExplosion();

        if(m_UnlockingAnimation != null)
        {
            // Expects the locked node created by SetVisuals(Locked), since SwapModels disables it.
            m_UnlockingAnimation.OnAnimationsCompleted = SwapModels;
            m_UnlockingAnimation.Play();
        }
        else
        {
            SwapModels();
        }
    }

    void SwapModels()
    {
        m_LockedNode.SetActive(false);
        Model.SetActive(true);
    }

    public void SpawnDestructibleExplosion()
    {
        SpawnExplosion(m_DestructibleExplosion);
    }

    void SpawnCollapsingExplosion()
    {
        SpawnExplosion(m_CollapsingExplosion);
    }

    void SpawnExplosion(GameObject a_Explosion)
    {
        VGPoolableObject poolableObject;

        if (a_Explosion != null && ObjectPoolManager.GetObject(a_Explosion, out poolableObject, true))
        {
            if (poolableObject != null)
            {
                // Pooled explosions are placed at the footprint's centre and turned to match the
                // structure.
                poolableObject.Transform.position = Centre;
                poolableObject.Transform.rotation = transform.rotation;

                poolableObject.Enable();
            }
            else
            {
                Debug.LogError("Retrieved poolable object, but was null!");
            }
        }
    }

    public override void ShowContextUI(UIPanel a_Panel, EContextUIMode a_Mode, BaseEditorHudScreen.EBaseMode a_BaseEditorMode)
    {
        if (m_ContextUI != null)
        {
            m_ContextUI.Show(a_Panel, this, a_BaseEditorMode);
            m_ContextUI.SetLabels(Definition.GetCostForDistrict(DistrictID));
            
            // Uses the same district cost as the label, so the tint matches the figure shown.
            if(Player.Get().Credits < Definition.GetCostForDistrict(DistrictID))
            {
                m_ContextUI.SetLevelLabelColor(ElementStyle.NotEnoughCreditsColor);
            }
            else
            {
                m_ContextUI.ResetLevelLabelStyle();
            }
        }
    }
}
