using System;

/// <summary>
/// Provides a method of notifying listeners of a change to the games speed.
/// </summary>
public interface ISpeedChanger
{
    /// <summary>
    /// Called when the speed this game is executing at changes.
    /// </summary>
    event Action<float> OnSpeedChanged;
}
