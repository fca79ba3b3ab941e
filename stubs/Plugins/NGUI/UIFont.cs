// Replaces NGUI 2.x (with the game maker's additions): a small stand-in written from its callers in src.
using UnityEngine;

/// <summary>A bitmap font, loaded from a prefab and named by labels.</summary>
public class UIFont : MonoBehaviour
{
}
