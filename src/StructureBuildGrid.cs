/*
 * Draws the highlight under a structure in the base editor and maps grid nodes to the vertex
 * colours of a morphing mesh. There are two highlight modes. With no build-grid animations set,
 * Init creates a tinted cube. Otherwise, state changes fade animations in or out and move the
 * tile's texture offset to the entry in m_BuildgridUVs. Awake prepares the animations, Init builds
 * the cube and the node-to-vertex map, and SetBuildgrid ignores a state that is already active.
 */
using UnityEngine;

public class StructureBuildGrid : MonoBehaviour 
{
    [System.Serializable]
    sealed class BuildgridUVSettings
    {
        public EBuildgridType m_BuildgridType;
        public Vector2 m_UVOffset = Vector2.zero;

        public BuildgridUVSettings(EBuildgridType a_BuildgridType,  Vector2 a_UVOffset)
        {
            m_BuildgridType = a_BuildgridType;
            m_UVOffset = a_UVOffset;
        }
    }

    [System.Serializable]
    sealed class BuildgridAnimationSettings
    {
        public Animation m_Animation;
        public AnimationClip m_FadeInClip;
        public AnimationClip m_FadeOutClip;
    }


    public enum EBuildgridType
    {
        None,
        Occupied,
        Invalid,
        Valid,
        Selected,
        SelectedDestructible,
        NotSelected,
        NotSelectedDestructible
    }
    [SerializeField]
    BuildgridUVSettings[]       m_BuildgridUVs;

    [SerializeField]
    BuildgridAnimationSettings[] m_BuildgridAnimations;

    [SerializeField]
    VanguardEffect_edit         m_BuildgridTile;

    [SerializeField]
    Mesh                        m_MorphingGridMesh;

    /// <summary>
    /// Holds one entry per grid node, (width+1)×(height+1) in total, with the index of the mesh
    /// vertex at that node. Nodes that no vertex lands on hold −1.
    /// </summary>
    int[,]                      m_MorphingNodeToVertex;

    GameObject                  m_SelectionGameObject;
    Transform                   m_SelectionGameObjectTransform;

    EBuildgridType              m_ActiveBuildgrid = EBuildgridType.None;

    AnimationNodeController     m_AnimNodeController;

    void Awake()
    {
        m_AnimNodeController = GetComponent<AnimationNodeController>();

        InitBuildgridAnimations();
    }

    public void Init(int a_StructureWidth, int a_StructureHeight)
    {
        if (m_BuildgridAnimations.Length == 0)
        {
            m_SelectionGameObject = GameObject.CreatePrimitive(PrimitiveType.Cube);
            m_SelectionGameObject.collider.enabled = false;
            m_SelectionGameObject.renderer.useLightProbes = true;
            m_SelectionGameObjectTransform = m_SelectionGameObject.transform;
            m_SelectionGameObjectTransform.parent = this.transform;
            m_SelectionGameObject.SetActive(false);

            m_SelectionGameObjectTransform.localPosition = new Vector3(0.0f, -1.0f, 0.0f);
            // Covers the footprint plus 0.2 of a cell, so a width of 2 gives 13.2 units.
            m_SelectionGameObjectTransform.localScale = new Vector3((a_StructureWidth + 0.2f) * 6.0f, 1.0f, (a_StructureHeight + 0.2f) * 6.0f);
        }

        InitMorphingGrid(a_StructureWidth, a_StructureHeight);
    }

    IntVector2 GetGridSpaceCoordinatesForPosition(Vector3 a_Position)
    {
        // Negates z so that grid rows grow toward −z, then divides by the 6-unit cell size and
        // rounds to the nearest node. (12.2, 0, −5.9) becomes (2.03, 0.98) and then (2,1), clamped
        // into the map's bounds.
        Vector2 position = new Vector2(a_Position.x, -a_Position.z);
        position /= 6.0f;

        position.x = Mathf.Round(position.x);
        position.y = Mathf.Round(position.y);

        IntVector2 coordinates = new IntVector2(position);
        coordinates.x = Mathf.Clamp(coordinates.x, 0, m_MorphingNodeToVertex.GetLength(0) - 1);
        coordinates.y = Mathf.Clamp(coordinates.y, 0, m_MorphingNodeToVertex.GetLength(1) - 1);

        return coordinates;
    }

    void SetFading(bool a_FadeIn)
    {
        // Cancels pause and stop coroutines left over from an earlier fade. Otherwise a fade-out
        // finishing late could disable the controller during a new fade-in.
        StopAllCoroutines();

        m_AnimNodeController.SetEnabled(true);

        foreach (BuildgridAnimationSettings setting in m_BuildgridAnimations)
        {
            setting.m_Animation.Play(a_FadeIn ? setting.m_FadeInClip.name : setting.m_FadeOutClip.name);

            // A fade-in is paused on its last frame by setting its speed to 0, which keeps the
            // grid visible. A fade-out is stopped and turns the controller off.
            if (a_FadeIn)
            {
                AnimationState animState = setting.m_Animation[setting.m_FadeInClip.name];
                animState.speed = 1.0f;
                StartCoroutine(PauseAnimationWhenDone(animState));
            }
            else
            {
                AnimationState animState = setting.m_Animation[setting.m_FadeOutClip.name];
                StartCoroutine(StopAnimationWhenDone(setting.m_Animation, animState));
            }
        }
    }

    System.Collections.IEnumerator PauseAnimationWhenDone(AnimationState a_AnimationState)
    {
        while (a_AnimationState.time < a_AnimationState.length)
        {
            yield return null;
        }

        a_AnimationState.speed = 0.0f;
    }

    System.Collections.IEnumerator StopAnimationWhenDone(Animation a_Animation, AnimationState a_AnimationState)
    {
        while (a_AnimationState.time < a_AnimationState.length)
        {
            yield return null;
        }

        a_Animation.Stop();
        m_AnimNodeController.SetEnabled(false);
    }

    void InitBuildgridAnimations()
    {
        foreach (BuildgridAnimationSettings setting in m_BuildgridAnimations)
        {
            foreach (AnimationState animState in setting.m_Animation)
            {
                // ClampForever lets time run past the clip length, which the wait loops in the two
                // coroutines need in order to end.
                animState.wrapMode = WrapMode.ClampForever;
            }

            setting.m_Animation.playAutomatically = false;
            setting.m_Animation.Stop();
        }

        // The controller stays off until the first SetFading call.
        m_AnimNodeController.SetEnabled(false);
    }

    void InitMorphingGrid(int a_StructureWidth, int a_StructureHeight)
    {
        if (m_MorphingGridMesh != null)
        {
            m_MorphingNodeToVertex = new int[a_StructureWidth + 1, a_StructureHeight + 1];

            for (int x = 0; x < m_MorphingNodeToVertex.GetLength(0); ++x)
            {
                for (int y = 0; y < m_MorphingNodeToVertex.GetLength(1); ++y)
                {
                    m_MorphingNodeToVertex[x, y] = -1;
                }
            }

            //We have a mesh with a vertex for each node in the grid, set up a nodeToVertexIndex map so we can get the color for 
            //a specific node position
            Vector3 minVertex = new Vector3(m_MorphingGridMesh.bounds.min.x, 0.0f, m_MorphingGridMesh.bounds.max.z);
            for (int i = 0; i < m_MorphingGridMesh.vertexCount; ++i)
            {
                Vector3 vertex = m_MorphingGridMesh.vertices[i];
                IntVector2 coordinates = GetGridSpaceCoordinatesForPosition(vertex - minVertex);
                // If two vertices round to the same node, the later vertex index wins.
                m_MorphingNodeToVertex[coordinates.x, coordinates.y] = i;
            }
        }
    }

    public void SetBuildgrid(EBuildgridType a_BuildgridType)
    {
        // Ignoring a repeated state keeps fades from restarting.
        if (m_ActiveBuildgrid == a_BuildgridType)
        {
            return;
        }

        if (m_SelectionGameObject != null)
        {
            Color c;
            switch (a_BuildgridType)
            {
                case EBuildgridType.Invalid:
                    c = new Color32(208, 131, 9, 255);
                    break;
                case EBuildgridType.Occupied:
                    c = new Color32(27, 100, 152, 255);
                    break;
                case EBuildgridType.Valid:
                    c = new Color32(33, 186, 62, 255);
                    break;

                default:
                    // Only three states have cube colours, and every other state is drawn clear.
                    // None also hides the cube.
                    c = Color.clear;
                    break;
            }
            m_SelectionGameObject.renderer.material.color = c;

            m_SelectionGameObject.SetActive(a_BuildgridType != EBuildgridType.None);
        }
        else
        {
            // A fade-in happens only when leaving None and a fade-out only when entering None.
            // Moving between two visible states just changes the UV offset.
            if (m_ActiveBuildgrid == EBuildgridType.None)
            {
                SetFading(true);
            }
            else if (a_BuildgridType == EBuildgridType.None)
            {
                SetFading(false);
            }

            // If no UV entry matches the state, the tile keeps its previous offset.
            BuildgridUVSettings uvSettings = System.Array.Find(m_BuildgridUVs, (BuildgridUVSettings grid) => grid.m_BuildgridType == a_BuildgridType);

            if (uvSettings != null)
            {
                m_BuildgridTile.TextureOffset = uvSettings.m_UVOffset;
            }
        }

        m_ActiveBuildgrid = a_BuildgridType;
    }

    /// <summary>
    /// Takes node coordinates inside the footprint and returns the vertex colour found through the
    /// node map, or white when there is no morphing mesh.
    /// </summary>
    public Color32 GetMorphingColor(IntVector2 a_LocalPosition)
    {
        if ( m_MorphingGridMesh == null )
        {
            return new Color32(255, 255, 255, 255);
        }
            
        IntVector2 nodeLocalPosition = a_LocalPosition;
        int vertex = m_MorphingNodeToVertex[nodeLocalPosition.x, nodeLocalPosition.y];
        return m_MorphingGridMesh.colors32[vertex];
    }
}
