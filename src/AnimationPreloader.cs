using UnityEngine;
using System;


public class AnimationPreloader : MonoBehaviour
{
    [SerializeField]
    private bool m_PreloadSelf = true;
    [SerializeField]
    private bool m_PreloadChildren;

    void Awake()
    {
        if (!m_PreloadSelf && !m_PreloadChildren)
        {
#if UNITY_EDITOR
            Debug.LogWarning(GetType().Name + " must preload either self or children.", this);
#endif
            return;
        }

        if (m_PreloadChildren)
        {
            if (m_PreloadSelf)
            {
                PreloadAnimations(gameObject.GetComponentsInChildren<Animation>(true));
            }
            else
            {
                GameObject thisGameObject = gameObject;

                PreloadAnimations(Array.FindAll(gameObject.GetComponentsInChildren<Animation>(true),
                    delegate(Animation obj) { return obj.gameObject != thisGameObject; }));
            }
        }
        else if (m_PreloadSelf)
        {
            PreloadAnimations(GetComponents<Animation>());
        }
    }

    private static void PreloadAnimations(Animation[] a_Animations)
    {
        foreach (Animation animation in a_Animations)
        {
            PreloadAnimation(animation);
        }
    }

    private static void PreloadAnimation(Animation a_Animation)
    {
        bool isPlaying = a_Animation.isPlaying;
        if (!isPlaying)
        {
            a_Animation.Play();
        }
        a_Animation.Sample();
        if (!isPlaying)
        {
            a_Animation.Stop();
        }
    }
}
