/// <summary>
/// An internal contract exposing a read-only isSingletonObject flag to implementers within the same
/// assembly.
/// </summary>
internal interface ISingletonMonoBehaviour
{
    bool isSingletonObject { get; }
}
