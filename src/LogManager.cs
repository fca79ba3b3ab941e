/*
 * Writes messages to the Unity console filtered by a fixed level of WARNING and by context bits.
 * Levels below WARNING go to Debug.LogError. Levels up to WARNING whose context has a bit in the
 * low 8 bits are also written as a warning or a plain log. INFORMATION and VERBOSE are never
 * written.
 */
using UnityEngine;

public class LogManager 
{
	public enum LMContext
	{
		// The first 8 bits are dedicated to context names
		DLC_MANAGER = 1 << 1,
		DOWNLOAD_MANAGER = 1 << 2,
		FILE_STREAM = 1 << 3,
		CONTEXT_04 = 1 << 4,
		CONTEXT_05 = 1 << 5
	}

	public enum LMLevel
	{
		NONE = 0,
		CRITICAL,
		ERROR,
		WARNING,
		INFORMATION,
		VERBOSE,
	};

	private const int MASK = 0xff;
	private const LMLevel LEVEL = LMLevel.WARNING;

	public static void Log(LMLevel level, LMContext context, string s)
	{
		if (level < LEVEL)
		{
			Debug.LogError(s);
		}
		if (level <= LEVEL && (context & (LMContext)MASK) != 0)
		{
			if (level == LMLevel.WARNING)
			{
				Debug.LogWarning(s);
			}
			else
			{
				Debug.Log(s);
			}
		}
	}
}
