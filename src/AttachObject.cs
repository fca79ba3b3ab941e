/*
 * Creates one instance of a prefab and parents it either under a named child of this object or
 * under this object directly. The instance is made at most once, in Awake or on a later Apply
 * call, and GetGameObjectPrefabInstance returns it afterwards. Static helpers find every transform
 * with a given name below a parent and turn a found transform into a slash-separated path relative
 * to that parent, which GetSocketPaths and GetSocketTransform return.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

public sealed class AttachObject : MonoBehaviour
{
    public string m_SocketName;
    [HideInInspector]
    [SerializeField]
    string m_SocketNameSearchInput;

    public GameObject m_GameObjectPrefab;

    [HideInInspector]
    public Transform m_SocketTransform;
    Transform m_Transform;

    bool m_Applied;

    GameObject m_GameObjectPrefabInstance;

    public GameObject GetGameObjectPrefabInstance()
    {
        return m_GameObjectPrefabInstance;
    }

    void Awake()
    {
        Apply();
    }

    /// <summary>
    /// Runs only once; a call that found no prefab and logged an error leaves it to a later call.
    /// </summary>
    public void Apply()
    {
        if (!m_Applied)
        {
            m_Transform = transform;

            if (m_GameObjectPrefab == null)
            {
                Debug.LogError("No prefab object attached!", this);
                return;
            }
            m_Applied = true;

            if (m_SocketName.Equals(string.Empty))
            {
                m_SocketTransform = null;
            }
            else
            {
                // Transform.Find accepts a slash path relative to this transform, so a value such
                // as "Arm/Hand" reaches a nested socket.
                m_SocketTransform = m_Transform.Find(m_SocketName);
            }

            Vector3 localPosition = Vector3.zero;
            Quaternion localRotation = Quaternion.identity;

            // With a socket, the instance is created at the socket's world pose; setting its
            // parent afterwards keeps that world pose, so it lines up with the socket.
            if (m_SocketTransform != null)
            {
                localPosition = m_SocketTransform.position;
                localRotation = m_SocketTransform.rotation;
            }

            // instantiate prefab
            m_GameObjectPrefabInstance = (GameObject)Instantiate(m_GameObjectPrefab, localPosition, localRotation);
            Transform instanceTransform = m_GameObjectPrefabInstance.transform;
            // no transform, but instantiate to us instead
            if (m_SocketTransform == null)
            {
                instanceTransform.parent = m_Transform;
                instanceTransform.localPosition = localPosition;
                instanceTransform.localRotation = localRotation;
            }
            // attach to transform
            else
            {
                instanceTransform.parent = m_SocketTransform;
            }
        }
    }

    public string[] GetSocketPaths(string a_SocketName)
    {
        // Cached lazily because this can run before Awake has set m_Transform.
        if (m_Transform == null)
        {
            m_Transform = transform;
        }

        Transform[] sockets = FindTransformsRecursively(m_Transform, a_SocketName);

        string[] paths = new string[sockets.Length];
        for (int i = 0; i < sockets.Length; i++)
        {
            paths[i] = GetPathFromTransform(m_Transform, sockets[i]);
        }

        return paths;
    }

    #region Static Methods

    public static Transform GetSocketTransform(Transform a_ParentTransform, string a_SocketName, out string a_SocketPath)
    {
        if (string.IsNullOrEmpty(a_SocketName))
        {
            // A null or empty name selects the parent itself, and the path comes back equal to
            // that name.
            a_SocketPath = a_SocketName;
            return a_ParentTransform;
        }

        Transform[] sockets = FindTransformsRecursively(a_ParentTransform, a_SocketName);

        // No transform has this name: no socket, and an empty path as GetPathFromTransform gives.
        if (sockets.Length == 0)
        {
            a_SocketPath = string.Empty;
            return null;
        }
        // The parent is checked first and children follow in GetComponentsInChildren order, so a
        // name on the parent wins over the same name lower down.
        Transform result = sockets[0];
        a_SocketPath = GetPathFromTransform(a_ParentTransform, result);

        return result;
    }

    static Transform[] FindTransformsRecursively(Transform a_ParentTransform, string a_TransformSearchName)
    {
        List<Transform> results = new List<Transform>();

        if (!string.IsNullOrEmpty(a_TransformSearchName))
        {
            if (a_ParentTransform.name.Equals(a_TransformSearchName))
            {
                results.Add(a_ParentTransform);
            }

            // Without the includeInactive argument only active objects are returned, and the
            // result also contains a_ParentTransform's own transform.
            Transform[] transforms = a_ParentTransform.GetComponentsInChildren<Transform>();

            if (transforms != null)
            {
                for (int i = 0; i < transforms.Length; i++)
                {
                    if (transforms[i].name.Equals(a_TransformSearchName))
                    {
                        results.Add(transforms[i]);
                    }
                }
            }
        }

        return results.ToArray();
    }

    static string GetPathFromTransform(Transform a_Parent, Transform a_Child)
    {
        StringBuilder stringBuilder = new StringBuilder();

        // Walks up from the child, prefixing "/name" at each step: for the chain P to Arm to Hand
        // it builds "/Arm/Hand", trimmed below to "Arm/Hand". Reaching the root without meeting
        // the parent returns an empty string, and a child equal to the parent also gives "".
        while (a_Child != a_Parent)
        {
            if (a_Child == null)
            {
                return string.Empty;
            }

            stringBuilder.Insert(0, "/" + a_Child.name);
            a_Child = a_Child.parent;
        }

        // Remove the first "/"
        if (stringBuilder.Length > 0)
        {
            stringBuilder.Remove(0, 1);
        }

        return stringBuilder.ToString();
    }

    #endregion
}
