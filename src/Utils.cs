using System;

/// <summary>
/// Small shared helpers: delegate calls that skip a null delegate.
/// </summary>
public static class Utils
{
	/// <summary>Invokes a_Action when it is not null.</summary>
	public static void SafeCall(Action a_Action)
	{
		if (a_Action != null)
		{
			a_Action();
		}
	}

	/// <summary>Invokes a_Action with a_Arg when it is not null; also callable as an extension.</summary>
	public static void SafeCall<T>(this Action<T> a_Action, T a_Arg)
	{
		if (a_Action != null)
		{
			a_Action(a_Arg);
		}
	}

	/// <summary>Invokes a_Action with both arguments when it is not null.</summary>
	public static void SafeCall<T1, T2>(Action<T1, T2> a_Action, T1 a_Arg1, T2 a_Arg2)
	{
		if (a_Action != null)
		{
			a_Action(a_Arg1, a_Arg2);
		}
	}
}
