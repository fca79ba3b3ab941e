/// <summary>
/// Base of the tests that load levels: a level load pauses the game until the mission scene unpauses it; the pause
/// is static, so it is undone after each test.
/// </summary>
public abstract class PauseTestBase : GameTestBase
{
	public override void Dispose()
	{
		if (PauseManager.IsPaused())
		{
			PauseManager.Unpause();
		}
		base.Dispose();
	}
}
