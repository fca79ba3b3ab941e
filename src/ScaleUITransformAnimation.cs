/*
 * While the Animation on this object plays, multiplies the local x and y position by the scale
 * factor each LateUpdate. This runs after the animation has written the frame's pose, and z is
 * left unchanged.
 */
using UnityEngine;



public class ScaleUITransformAnimation : MonoBehaviour
{
    // Private variable
    private Transform m_CachedTransform = null;
    private Animation m_CachedAnimation = null;
    /// <summary>
    /// Starts at 0 until SetScaleFactor is called, and 0 puts x and y at zero during playback.
    /// </summary>
    private float m_Scale;

    public void SetScaleFactor( float a_Scale )
    {
        m_Scale = a_Scale;
    }

    // Use this for initialization
    void Awake()
    {
        m_CachedTransform = transform;
        m_CachedAnimation = GetComponent<Animation>();
    }

    // Update is called once per frame
    void LateUpdate()
    {
        if (m_CachedAnimation.isPlaying)
        {
            Vector3 pos = m_CachedTransform.localPosition;
            pos.x *= m_Scale;
            pos.y *= m_Scale;
            m_CachedTransform.localPosition = pos;
        }
    }
}
