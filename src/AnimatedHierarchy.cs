/*
 * Drives every Animation, ParticleSystem and AnimationSequence found under this object as one unit
 * when it is enabled or disabled. The components are gathered once, in Init or else in Start, and
 * the cached arrays are then read by Enable, Disable and the preload step. Enable restarts only
 * the components flagged to start automatically, while Disable stops all of them. Preloading
 * samples each Animation once, so its pose is evaluated before the hierarchy is shown.
 */
using System;
using UnityEngine;

public class AnimatedHierarchy : ComponentEnabler
{
    //*********************
    // PUBLIC MEMBERS
    //*********************

    public bool PreloadOnStart { get; set; }

    //*********************
    // PRIVATE MEMBERS
    //*********************

    private Animation[] m_Animations;
    private ParticleSystem[] m_ParticleSystems;
    private AnimationSequence[] m_AnimationSequences;

    private bool m_Initialised = false;
    /// <summary>
    /// Set by PreloadInternal; Preload checks it, but the PreloadOnStart branch in Start does not.
    /// </summary>
    private bool m_Preloaded = false;

    //*********************
    // PUBLIC METHODS
    //*********************

    private static OUTPUT[] FindAllOfType<INPUT, OUTPUT>(INPUT[] a_Input) where OUTPUT : class
    {
        Type type = typeof(OUTPUT);
        INPUT[] filteredResult = Array.FindAll(a_Input, element => element.GetType() == type);
        OUTPUT[] result = Array.ConvertAll(filteredResult, element => element as OUTPUT);

        if(result == null)
        {
            result = new OUTPUT[0];
        }

        return result;
    }

    private void InitializeInternal()
    {
        // Passing true includes components on inactive children, so parts of the hierarchy that
        // start hidden are still controlled.
        Component[] components = GetComponentsInChildren<Component>(true);

        m_Animations = FindAllOfType<Component, Animation>(components);
        m_ParticleSystems = FindAllOfType<Component, ParticleSystem>(components);
        m_AnimationSequences = FindAllOfType<Component, AnimationSequence>(components);

        m_Initialised = true;
    }

    private void CacheAnimationSamples()
    {
        foreach(Animation anim in m_Animations)
        {
            // Play then Sample evaluates the clip at its current time; an animation that was idle
            // is stopped again afterwards, so its playing state ends as it began.
            bool isPlaying = anim.isPlaying;
            if (!isPlaying)
            {
                anim.Play();
            }
            anim.Sample();
            if (!isPlaying)
            {
                anim.Stop();
            }
        }
    }

    private void PreloadInternal()
    {
        CacheAnimationSamples();        
        m_Preloaded = true;
    }

    public override void Init()
    {
        base.Init();

        InitializeInternal();
    }

    public void Preload()
    {
        if (!m_Preloaded)
        {
            PreloadInternal();
        }
    }

    protected override void Start()
    {
        base.Start();

        // Init may already have gathered the components; this covers objects whose Init was never
        // called.
        if (!m_Initialised)
        {
            InitializeInternal();
        }

        if(PreloadOnStart)
        {
            PreloadInternal();
        }
    }

    public override void Enable()
    {
        base.Enable();

        // Reads the cached arrays, so Init or Start must have run before the first Enable.
        foreach (Animation anim in m_Animations)
        {
            if(anim.playAutomatically)
            {
                anim.Play();
            }
        }
        
        foreach (AnimationSequence anim in m_AnimationSequences)
        {
            if(anim.PlayAutomatically)
            {
                anim.Play();
            }
        }

        foreach (ParticleSystem partSys in m_ParticleSystems)
        {
            if (partSys.playOnAwake)
            {
                partSys.Play();
            }
        }
    }

    public override void Disable()
    {
        base.Disable();

        foreach (AnimationSequence anim in m_AnimationSequences)
        {
            anim.Stop();
        }
        
        foreach (Animation anim in m_Animations)
        {
            anim.Stop();
        }

        foreach (ParticleSystem partSys in m_ParticleSystems)
        {
            partSys.Stop();
        }
    }
}
