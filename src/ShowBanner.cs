using UnityEngine;

/// <summary>
/// Declares a MonoBehaviour with no members, so attaching it adds no behaviour.
/// </summary>
public class ShowBanner : MonoBehaviour {

}
