// Replaces NGUI 2.x (with the game maker's additions): a small stand-in written from its callers in src.
using UnityEngine;

/// <summary>A sprite atlas, loaded from a prefab and named by sprites.</summary>
public class UIAtlas : MonoBehaviour
{
}
