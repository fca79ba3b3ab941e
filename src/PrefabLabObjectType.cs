/// <summary>
/// Represents a specific versino of a Prefab.
/// Used for StrcutureCompletedSequenceLab
/// </summary>
public enum PrefabLabObjectType
{
    /// <summary>
    /// Root is 0, so an unset value reads as Root rather than NotSpecified.
    /// </summary>
    Root,
    SkinnedMesh,
    NotSpecified,
    Old,
}
