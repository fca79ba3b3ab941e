/*
 * Draws a material onto a full-screen quad with an orthographic camera and reads the result into a
 * new Texture2D. RenderToTexture builds the quad and camera when needed and renders into a
 * temporary RenderTexture. It copies the pixels out with ReadPixels, then destroys both objects.
 * Destroyed objects compare equal to null, so each call builds them again.
 */
using UnityEngine;

public static class TextureRenderer
{
    private static Camera m_Camera;
    private static MeshRenderer m_QuadRenderer;

    public static Texture2D RenderToTexture(int a_Width, int a_Height, Material a_Material)
    {
        InitFullscreenQuad();
        InitCamera();
        // No mipmaps are created, which matches the Apply call below that skips updating them.
        var tex = new Texture2D(a_Width, a_Height, TextureFormat.ARGB32, false);

        m_QuadRenderer.sharedMaterial = a_Material;

        var rt = new RenderTexture(a_Width, a_Height, 16, RenderTextureFormat.ARGB32);
        m_Camera.targetTexture = rt;
        m_Camera.Render();

        Graphics.SetRenderTarget(rt);
        // ReadPixels copies from the active render target, which is why rt is made active just
        // before.
        tex.ReadPixels(new Rect(0.0f, 0.0f, a_Width, a_Height), 0, 0);
        tex.Apply(false, false);

        // Resets the render target before rt is released.
        Graphics.SetRenderTarget((RenderTexture)null);
        rt.Release();
        Object.DestroyImmediate(m_Camera.gameObject);
        Object.DestroyImmediate(m_QuadRenderer.gameObject);

        return tex;
    }

    private static void InitFullscreenQuad()
    {
        if (m_QuadRenderer == null)
        {
            GameObject quadObj = new GameObject("FullscreenQuad");
            MeshFilter filter = quadObj.AddComponent<MeshFilter>();
            Mesh mesh = new Mesh();
            // The corners lie at z = 1, in front of a camera at the origin, and span -1 to 1 in y,
            // which is the full view height at orthographicSize 1.
            mesh.vertices = new Vector3[]
            {
                new Vector3(-1.0f, -1.0f, 1.0f),
                new Vector3(-1.0f,  1.0f, 1.0f),
                new Vector3( 1.0f, -1.0f, 1.0f),
                new Vector3( 1.0f,  1.0f, 1.0f),
            };
            mesh.uv = new Vector2[]
            {
                new Vector2(0.0f, -1.0f),
                new Vector2(0.0f,  0.0f),
                new Vector2(1.0f, -1.0f),
                new Vector2(1.0f,  0.0f),
            };
            // Two triangles, 0-1-2 and 2-1-3, cover the quad.
            mesh.triangles = new int[] { 0, 1, 2, 2, 1, 3 };
            filter.sharedMesh = mesh;
            m_QuadRenderer = quadObj.AddComponent<MeshRenderer>();
        }
    }

    private static void InitCamera()
    {
        if (m_Camera == null)
        {
            GameObject camObj = new GameObject("TextureRendererCamera");
            m_Camera = camObj.AddComponent<Camera>();
            m_Camera.orthographic = true;
            // A size of 1 makes the half-height of the view 1, matching the quad's y range.
            m_Camera.orthographicSize = 1.0f;
        }
    }
}
