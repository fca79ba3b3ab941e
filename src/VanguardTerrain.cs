/*
 * Holds public inspector settings and has no methods. The settings cover vertex and texture
 * hardness, a second texture's importance and bias, and angle, offset and tiling for two splat
 * layers. The object must have a MeshRenderer.
 */
using UnityEngine;

/// <summary>
/// Attach to an object with a mesh renderer
/// </summary>
[RequireComponent( typeof( MeshRenderer ) )]
public class VanguardTerrain : MonoBehaviour
{
	public float vertexHardness = 5;
	public float textureHardness;
	public float texture2Importance = 5;
    public float texture2Bias;
    public float splat1Angle;
	public float splat1OffsetU;
	public float splat1OffsetV;
	public float splat1TilingU = 1;
	public float splat1TilingV = 1;
	public float splat2Angle;
	public float splat2OffsetU;
	public float splat2OffsetV;
	public float splat2TilingU = 1;
	public float splat2TilingV = 1;
}
