// Stand-in of the Omniata and Zaltebex SDK plugins (see README): their QueueElement, the one global class that both
// EventPolicy interfaces (src/omniata, src/Zaltebex) take.
using System.Collections.Generic;

/// <summary>
/// One tracked event, as queued for sending: its type and parameters.
/// </summary>
public class QueueElement
{
	public QueueElement(string a_EventType, Dictionary<string, string> a_Parameters)
	{
		EventType = a_EventType;
		Parameters = a_Parameters;
	}

	public string EventType { get; private set; }

	public Dictionary<string, string> Parameters { get; private set; }
}
