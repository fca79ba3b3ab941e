/*
 * Describes one queued server call: its request type, operation path, input object,
 * connection-error policy and callbacks, plus a retry counter and running flag that
 * ASFRequestHandler updates. The base class holds a success callback that takes no content.
 * ASFRequest<T> records typeof(T) as the decode target and passes the decoded object to its
 * callback, cast to T. ASFBlockRequest is a MARKER entry with no operation, input or callbacks.
 * Start marks the request running, and Success or Failed clear that flag after calling back.
 */
using System;

public class ASFRequestBase
{
	private ASFRequestType m_RequestType;
	private string m_Operation;
	private object m_Input;
	private ASFRequestHandler.EConnectionErrorAction m_ConnectionErrorAction;
	
    // Success callback for requests with no return content
    private Action m_Success;
    private ServerAPI.ServerErrorHandler m_Failure;
	/// <summary>
	/// Stays null for base requests; ASFRequest&lt;T&gt; sets it to typeof(T) so the handler knows
	/// what to decode the response into.
	/// </summary>
	protected Type m_ResponseContentType = null;
	/// <summary>
	/// Counts consecutive timeouts during the silent-retry phase; the handler resets it to 0 before
	/// showing a retry popup.
	/// </summary>
	private int m_RequestAttempt;
	private bool m_Running;

	public ASFRequestBase(ASFRequestType	a_RequestType,
						  string			a_Operation,
						  object			a_Input,
						  ASFRequestHandler.EConnectionErrorAction a_ConnectionErrorAction,
						  Action			a_Success,
						  ServerAPI.ServerErrorHandler		a_Failure)
	{
		m_RequestType			= a_RequestType;
		m_Operation				= a_Operation;
		m_Input					= a_Input;
		m_ConnectionErrorAction	= a_ConnectionErrorAction;
		m_Success				= a_Success;
		m_Failure				= a_Failure;
		m_Running				= false;
		m_ResponseContentType	= null;
	}

	public string Operation		{ get { return m_Operation; } }
	public ASFRequestType RequestType { get { return m_RequestType; } }
	public object Input			{ get { return m_Input; } }
	public ASFRequestHandler.EConnectionErrorAction ConnectionErrorAction { get { return m_ConnectionErrorAction; } }
	public int RequestAttempt	{ get { return m_RequestAttempt; } }
	public bool Running			{ get { return m_Running; } }
	public Type ResponseContentType	{ get { return m_ResponseContentType; } }
	public virtual bool ResponseContent { get { return false; } }

	public void IncreaseRequestAttempt()
	{
		m_RequestAttempt++;
	}

	public void ResetRequestAttempts()
	{
		m_RequestAttempt = 0;
	}

	public void Start()
	{
		m_Running = true;
	}

	/// <summary>
	/// The base version ignores a_Result, because requests without response content only signal
	/// completion.
	/// </summary>
	public virtual void Success(object a_Result)
	{
		Utils.SafeCall(m_Success);
		m_Running = false;
    }

    public void Failed(ServerAPI.ServerError a_Error)
    {
        // A null failure callback is allowed; Running is still cleared.
        if (m_Failure != null)
            m_Failure(a_Error);
        m_Running = false;
    }
}

/// <typeparam name="T">Expected return type</typeparam>
public class ASFRequest<T> : ASFRequestBase
{
    private Action<T> m_Success;

    public ASFRequest(ASFRequestType	                                a_RequestType,
						string			                            a_Operation,
						object			                            a_Input,
						ASFRequestHandler.EConnectionErrorAction    a_ConnectionErrorAction,
						Action<T>			                        a_Success,
						ServerAPI.ServerErrorHandler	            a_Failure) :
                        base(a_RequestType, a_Operation, a_Input, a_ConnectionErrorAction, null, a_Failure)
    {
        m_ResponseContentType = typeof(T);
        m_Success = a_Success;
    }

    public override bool ResponseContent { get { return true;} }

    public override void Success(object a_Result)
    {
        // The base callback was passed as null, so this step only clears Running before the typed
        // callback receives the result. The cast throws InvalidCastException if a_Result is not a
        // T.
        base.Success(a_Result);
        m_Success((T)a_Result);
    }
}

public class ASFBlockRequest : ASFRequestBase
{
    /// <summary>
    /// RetryRestart counts as blocking in HasBlockingQueryQueued while the marker is queued.
    /// </summary>
    public ASFBlockRequest() :
        base(ASFRequestType.MARKER, string.Empty, null, ASFRequestHandler.EConnectionErrorAction.RetryRestart, null, null)
    {
    }
}
