/*
 * Shows how full a steel generator is by switching on one of several child model nodes, and plays
 * a collect animation when the generator is emptied. Init supplies the timing from the structure
 * definition, and LinkToSteelGenerator attaches the generator and subscribes to its
 * GeneratorEmptied event. Update only acts after both have happened: it polls the generator once
 * every m_TimeStep seconds of VGTime.realtimeSinceStartup and picks a node from
 * GameData.ModelSwapPoints. An empty event delays the next poll, starts the collect coroutine and
 * forwards the amount collected. Node 0 is the state whose departure raises SteelAvailable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SteelGeneratorVisuals : MonoBehaviour 
{
    [SerializeField]
    private GameObject[] m_FillPercentageStateNodes;

    [SerializeField]
    private string m_CollectAnimationName;

    /// <summary>
    /// Index into m_FillPercentageStateNodes of the node that is currently shown. Leaving index 0
    /// for a higher one raises SteelAvailable.
    /// </summary>
    int m_ActiveNodeIndex;
    bool m_Initialized;

    /// <summary>
    /// Seconds between polls, plus the generator's capacity and the post-empty pause, all in
    /// seconds. All three are derived from m_SecondsPerSteel in Init.
    /// </summary>
    int m_TimeStep;
    float m_UpdateTime;
    int m_SecondsCapacity;
    int m_SecondsDelayAfterEmpty;

    SteelGenerator m_SteelGenerator;

    public event Action<int> GeneratorEmptied;
    public event Action SteelAvailable;
    public event Action OnCollectAnimationDone;

    void Awake()
    {
        m_Initialized = false;
    }
	
    void Update() 
    {
        if (!m_Initialized || m_SteelGenerator == null)
        {
            return;
        }

        // Init sets m_UpdateTime to 0, so the first Update after linking polls at once. Later
        // polls are spaced m_TimeStep seconds apart.
        if (VGTime.realtimeSinceStartup > m_UpdateTime)
        {
            UpdateNodes();

            m_UpdateTime = VGTime.realtimeSinceStartup + m_TimeStep;
        }
    }

    public void LinkToSteelGenerator(SteelGenerator a_SteelGenerator)
    {
        m_SteelGenerator = a_SteelGenerator;
        m_SteelGenerator.GeneratorEmptied += OnEmpty;


        // If Init has already run, the empty node is shown straight away. If linking happens
        // first, nothing changes until the first poll.
        if (m_Initialized)
        {
            SetActiveNode(0);
        }
    }

    public void Init(GameData.StructureDefinition a_StructureDefinition)
    {
        m_TimeStep = a_StructureDefinition.m_SecondsPerSteel;
        // Capacity is converted to seconds of production so it can be compared with
        // TryGetSteelSeconds. For example, capacity 10 at 30 seconds per steel gives 300.
        m_SecondsCapacity = a_StructureDefinition.m_Capacity * a_StructureDefinition.m_SecondsPerSteel;
        m_SecondsDelayAfterEmpty = a_StructureDefinition.m_SecondsPerSteel;

        m_UpdateTime = 0.0f;

        m_Initialized = true;
    }

    public float SecondsUntilGeneratorFull()
    {
        double steel = 0.0;
        m_SteelGenerator.TryGetSteelSeconds(out steel);

        return (float)(m_SecondsCapacity - steel);
    }

    void OnDestroy()
    {
        if (m_SteelGenerator != null)
        {
            m_SteelGenerator.GeneratorEmptied -= OnEmpty;
        }
    }

    void OnEmpty(int a_SteelCollected)
    {
        // Pushing m_UpdateTime forward holds off polling while the animation plays. The same value
        // is passed to the coroutine as a token that a later empty event will replace.
        m_UpdateTime = VGTime.realtimeSinceStartup + m_SecondsDelayAfterEmpty;

        StartCoroutine(PlayCollectAnimationAndSwapToEmptyModel(m_UpdateTime));

        Utils.SafeCall(GeneratorEmptied, a_SteelCollected);
    }

    /// <summary>
    /// Plays the collect clip on the current node and waits for its length in real time. It then
    /// rewinds the clip to frame 0 and samples it so the node rests in its start pose, and raises
    /// OnCollectAnimationDone.
    /// </summary>
    IEnumerator PlayCollectAnimationAndSwapToEmptyModel(float a_UpdateTimeAtCoroutineStart)
    {
        Animation collectAnimation = m_FillPercentageStateNodes[m_ActiveNodeIndex].GetComponent<Animation>();
        AnimationClip clip = collectAnimation.GetClip(m_CollectAnimationName);

        collectAnimation.Play(m_CollectAnimationName);
        float timeAnimationIsDone = VGTime.realtimeSinceStartup + clip.length;

        while (VGTime.realtimeSinceStartup < timeAnimationIsDone)
        {
            yield return null;
        }

        collectAnimation[m_CollectAnimationName].normalizedTime = 0.0f;
        collectAnimation.Sample();
        collectAnimation.Stop(m_CollectAnimationName);

        Utils.SafeCall(OnCollectAnimationDone);

        if (a_UpdateTimeAtCoroutineStart == m_UpdateTime)
        {
            //We haven't asked for another runthorugh of this animation in the amount of time between the animation being played
            //and us stopping it. And we thus want to push the player to actually start over using the other machines
            SetActiveNode(0);
        }
    }

    void UpdateNodes()
    {
        double fSteelSeconds;
        if (m_SteelGenerator.TryGetSteelSeconds(out fSteelSeconds))
        {
            // The steel seconds are rounded before dividing, so 149.6 of 300 becomes 150 and gives
            // pct 0.5.
            int steelSeconds = Mathf.RoundToInt((float)fSteelSeconds);

            float pct = (float)steelSeconds / m_SecondsCapacity;

            int nodes = GameData.ModelSwapPoints.Length;
            // Swap points are scanned from the last one down, and the first one that pct reaches
            // selects node i + 1. With points 0.25, 0.5 and 0.75, a pct of 0.5 selects node 2. If
            // no point is reached, the active node is left unchanged.
            for (int i = nodes - 1; i >= 0 ; i--)
            {
                if (pct >= GameData.ModelSwapPoints[i].m_SwapPoint)
                {
                    SetActiveNode(i + 1);
                    break;
                }
            }
        }
    }

    void SetActiveNode(int a_index)
    {
        // SteelAvailable fires only on the move out of node 0, not on every change between fuller
        // nodes.
        if (m_ActiveNodeIndex == 0 && a_index > 0)
        {
            Utils.SafeCall(SteelAvailable);
        }

        m_ActiveNodeIndex = a_index;

        // Exactly the node at a_index is enabled and every other node is disabled.
        for (int i = 0; i < m_FillPercentageStateNodes.Length; ++i)
        {
            m_FillPercentageStateNodes[i].SetActive(i == a_index);
        }

    }

    /// <summary>
    /// Runs in the editor. It fills the node array from this object's direct children, sorted by
    /// name, and only when the array is empty.
    /// </summary>
    void OnValidate()
    {
        if (m_FillPercentageStateNodes == null || m_FillPercentageStateNodes.Length == 0)
        {
            List<GameObject> nodes = GetChildren(this.gameObject);

            if (nodes.Count != 0)
            {
                nodes.Sort((GameObject a, GameObject b) => a.name.CompareTo(b.name));
                m_FillPercentageStateNodes = nodes.ToArray();
            }
        }
    }

    static List<GameObject> GetChildren(GameObject a_GameObject)
    {
        List<GameObject> children = new List<GameObject>(a_GameObject.transform.childCount);
        foreach (Transform child in a_GameObject.transform)
        {
            children.Add(child.gameObject);
        }

        return children;
    }
}
