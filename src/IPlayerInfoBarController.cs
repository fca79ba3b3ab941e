/// <summary>
/// A single-method contract for turning automatic player info syncing on or off.
/// </summary>
public interface IPlayerInfoBarController
{
    void AllowPlayerInfoAutoSync(bool a_AutoSync);
}
