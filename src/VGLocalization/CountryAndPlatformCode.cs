/*
 * Both enums put None at zero, so a default value of either type is None.
 */
namespace VGLocalization
{
    public enum CountryCode
    {
        None = 0,
        US,
    }

    public enum PlatformCode
    {
        None = 0,
        Android,
        WindowsPhone8,
        IOS,
    }
}
