/// <summary>
/// Names four request kinds, with GET fixed at zero and the rest numbered in declaration order from
/// there.
/// </summary>
public enum ASFRequestType
{
    GET = 0,
    POST,
    POST_SESSION,
    MARKER,
}
