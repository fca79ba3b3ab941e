using System;

/// <summary>
/// Interface that should be implemented by any component (typically singleton) that expects to be
/// registered according the RegisteredComponent attribute.
/// </summary>
public interface IRegisteredComponent
{
    /// <summary>
    /// Returns the type that should be passed to the RegisteredComponent binding mechanism.
    /// </summary>
    Type GetRegisteredComponentBaseClassType();
}
