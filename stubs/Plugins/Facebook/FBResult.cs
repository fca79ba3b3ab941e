// Stand-in of the Facebook SDK plugin (see README): its FBResult, written from src's callers (Error, Text).

/// <summary>
/// The answer to a Facebook call: Text on success, Error (else null) on failure.
/// </summary>
public class FBResult
{
	public FBResult(string a_Text, string a_Error)
	{
		Text = a_Text;
		Error = a_Error;
	}

	public string Text { get; private set; }

	public string Error { get; private set; }
}
