/*
 * Caches the Animation, MeshRenderer and SkinnedMeshRenderer components picked by two inspector
 * flags, so SetEnabled can switch them all on or off together. Initialize runs only once, from
 * Awake or from the first SetEnabled call, whichever comes first. Components added after that are
 * never picked up.
 */
using UnityEngine;
using System;


/// <summary>
/// Enables/disables a transform's animation, mesh renderer, and skinned mesh renderer.
/// The 'self' refers to this transform.  The 'children' refer to all of the transform's children.
/// </summary>
public class AnimationNodeController : MonoBehaviour
{
    [SerializeField]
    private bool m_ControlSelf = true;
    [SerializeField]
    private bool m_ControlChildren;
    private Animation[] m_Animations;
    private MeshRenderer[] m_MeshRenderers;
    private SkinnedMeshRenderer[] m_SkinnedMeshRenderers;
    private bool m_Initialized;

    void Awake()
    {
        Initialize();
    }

    private void Initialize()
    {
        if (!m_Initialized)
        {
            // Both flags: the true argument also takes components on inactive descendants, and
            // GetComponentsInChildren includes this object itself.
            if (m_ControlSelf && m_ControlChildren)
            {
                m_Animations = gameObject.GetComponentsInChildren<Animation>(true);
                m_MeshRenderers = gameObject.GetComponentsInChildren<MeshRenderer>(true);
                m_SkinnedMeshRenderers = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            }
            else if (m_ControlSelf)
            {
                m_Animations = GetComponents<Animation>();
                m_MeshRenderers = GetComponents<MeshRenderer>();
                m_SkinnedMeshRenderers = GetComponents<SkinnedMeshRenderer>();
            }
            else if (m_ControlChildren)
            {
                // Children only: components on this object are filtered out, and every descendant
                // is kept.
                GameObject thisGameObject = gameObject;

                m_Animations = Array.FindAll(gameObject.GetComponentsInChildren<Animation>(true),
                    delegate(Animation obj) { return obj.gameObject != thisGameObject; });
                m_MeshRenderers = Array.FindAll(gameObject.GetComponentsInChildren<MeshRenderer>(true),
                    delegate(MeshRenderer obj) { return obj.gameObject != thisGameObject; });
                m_SkinnedMeshRenderers = Array.FindAll(gameObject.GetComponentsInChildren<SkinnedMeshRenderer>(true),
                    delegate(SkinnedMeshRenderer obj) { return obj.gameObject != thisGameObject; });
            }
            else
            {
                // Neither flag: empty arrays let SetEnabled loop without null checks.
                m_Animations = new Animation[0];
                m_MeshRenderers = new MeshRenderer[0];
                m_SkinnedMeshRenderers = new SkinnedMeshRenderer[0];
            }

            m_Initialized = true;
        }
    }

	public void SetEnabled(bool a_Enabled)
    {
        // Makes a call before Awake still see a filled cache.
        Initialize();

        foreach (Animation animation in m_Animations)
        {
            animation.enabled = a_Enabled;
        }

        foreach (MeshRenderer renderer in m_MeshRenderers)
        {
            renderer.enabled = a_Enabled;
        }

        foreach (SkinnedMeshRenderer renderer in m_SkinnedMeshRenderers)
        {
            renderer.enabled = a_Enabled;
        }
    }
}
