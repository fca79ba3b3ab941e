/*
 * Sends requests to a web service one at a time from a FIFO queue. The public Get/Post methods
 * enqueue a request and pump the queue; only the head entry is started, and it is dequeued when
 * its completion callback fires. Each request becomes a Unity WWW with a codec-encoded body, and
 * session posts also get an Authorization header signed with HMAC-SHA1 under the session key.
 * GetErrorStateForRequest turns each response into a ServerError or null. Connection errors under
 * retry policies go to the retry flow and popups, while other outcomes reach the request's success
 * or failure callback, decoded first when a typed result is expected. InitialiseSession must run
 * before any session post, since signing needs the session key and authorisation buffer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ASFRequestHandler
{
	/// <summary>
	/// Retry, RetryRestart and RetryCancel send connection errors to the retry flow; Continue
	/// passes them to the request's failure handler. RetryCancel and RetryRestart also count as
	/// blocking in HasBlockingQueryQueued.
	/// </summary>
	public enum EConnectionErrorAction
	{
		RetryRestart,
		RetryCancel,
		Retry,
		Continue,
	}

	// Hash Offset must match on both sides of the communications
	private const int s_SignatureHashOffset = 16;
	private const int s_SignatureHashLength = 20;
	/// <summary>
	/// The authorisation buffer is 36 bytes: bytes 0–15 are signed (client ID, with the request
	/// index at 12–15) and bytes 16–35 receive the 20-byte HMAC-SHA1 signature.
	/// </summary>
	private const int s_AuthorisationLength = s_SignatureHashOffset + s_SignatureHashLength;

	/// <summary>
	/// The attempt count is incremented before this check, so the first two timeouts retry silently
	/// (1 and 2 are below 3) and the third goes to a popup.
	/// </summary>
	private const int s_MaxRequestAttempts  = 3;

	private System.Uri m_ServiceUri;

	/// <summary>
	/// Pre-incremented, so the first GetNextOperationIndex call returns 2.
	/// </summary>
	int m_OperationIndex = 1;
	private ICodec m_Codec;

	/// <summary>
	/// Counts signed session requests since the last InitialiseSession or EndSession; its value
	/// goes into the signed bytes, so each signature differs.
	/// </summary>
	int m_SessionRequestIndex;
	private byte[] m_SessionKey;
	private byte[] m_Authorisation;

	/// <summary>
	/// The WWW in flight; Request sets it, and its completion callback or StopAndClearAllRequests
	/// clears it.
	/// </summary>
	ASyncWebRequest				m_CurrentRunningRequest;
	/// <summary>
	/// The head is the request running or next to run; it is removed only after its completion
	/// callback fires.
	/// </summary>
	Queue<ASFRequestBase>		m_PendingRequests = new Queue<ASFRequestBase>();

	public ASFRequestHandler(ICodec codec, System.Uri serviceUri)
	{
		m_ServiceUri = serviceUri;
		m_Codec = codec;
	}

    private static bool IsRetryConnectionErrorAction( EConnectionErrorAction a_ConnectionErrorAction )
    {
        return a_ConnectionErrorAction == EConnectionErrorAction.RetryCancel || a_ConnectionErrorAction == EConnectionErrorAction.RetryRestart || a_ConnectionErrorAction == EConnectionErrorAction.Retry;
    }

	public void InitialiseSession(byte[] a_SessionKey, byte[] a_ClientID)
	{
		m_SessionRequestIndex = 0;
		m_SessionKey = a_SessionKey;
		// A fresh buffer for each session with the client ID copied to offset 0; CopyTo throws if
		// the ID is longer than 36 bytes.
		m_Authorisation = new byte[s_AuthorisationLength];
		a_ClientID.CopyTo(m_Authorisation, 0);

		Session.Instance.StartSession();
	}

	public void EndSession()
	{
		m_SessionRequestIndex = 0;
		m_SessionKey = null;
		m_Authorisation = null;

		Session.Instance.EndSession();
	}

	public bool HasActiveSession()
	{
		return m_SessionKey != null;
	}

	public int GetNextOperationIndex()
	{
		return ++m_OperationIndex;
	}

	/// <summary>
	/// Adding GetJSON to the Queue, it will be processed later
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="a_Operation"></param>
	/// <param name="a_Success"></param>
	/// <param name="a_Failure"></param>
	public void GetJSON<T>(string a_Operation, Action<T> a_Success, ServerAPI.ServerErrorHandler a_Failure, EConnectionErrorAction a_ConnectionErrorAction)
	{
        // If the queue was empty, pumping starts this request at once; otherwise it waits until
        // every earlier entry has completed.
        ASFRequest<T> request = new ASFRequest<T>(ASFRequestType.GET, a_Operation, null, a_ConnectionErrorAction, a_Success, a_Failure);
        QueueRequest(request);
        PumpQueue();
	}

	/// <summary>
	/// Adding PostJSON to the Queue, it will be processed later
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="a_Operation"></param>
	/// <param name="a_Success"></param>
	/// <param name="a_Failure"></param>
	/// <param name="a_Input"></param>
	public void PostJSON<T>(string a_Operation, Action<T> a_Success, ServerAPI.ServerErrorHandler a_Failure, EConnectionErrorAction a_ConnectionErrorAction, object a_Input)
	{
		ASFRequest<T> request = new ASFRequest<T>(ASFRequestType.POST, a_Operation, a_Input, a_ConnectionErrorAction, a_Success, a_Failure);
        QueueRequest(request);
        PumpQueue();
	}

    public void PostJSONSessionRequest<T>(string a_Operation, Action<T> a_Success, ServerAPI.ServerErrorHandler a_Failure, EConnectionErrorAction a_ConnectionErrorAction, object a_Input, bool a_IsCriticalRequest = false)
    {
        ASFRequest<T> request = new ASFRequest<T>(ASFRequestType.POST_SESSION, a_Operation, a_Input, a_ConnectionErrorAction, a_Success, a_Failure);
        QueueRequest(request, a_IsCriticalRequest);
        PumpQueue();
    }

    public void PostJSONSessionRequest(string a_Operation, Action a_Success, ServerAPI.ServerErrorHandler a_Failure, EConnectionErrorAction a_ConnectionErrorAction, object a_Input)
    {
        // Uses the base request, so the response body is not decoded and a_Success is called
        // without arguments.
        ASFRequestBase request = new ASFRequestBase(ASFRequestType.POST_SESSION, a_Operation, a_Input, a_ConnectionErrorAction, a_Success, a_Failure);
        QueueRequest(request);
        PumpQueue();
    }

	public void StopAndClearAllRequests()
	{
		if (m_PendingRequests.Count != 0)
		{
			m_PendingRequests.Clear();
		}
		if (m_CurrentRunningRequest != null)
		{
			m_CurrentRunningRequest.Abort();
			m_CurrentRunningRequest = null;
		}
	}

    public void AddBlockToRequestQueue()
    {
        // When the marker reaches the head, PumpQueue removes it without sending anything.
        QueueRequest(new ASFBlockRequest(), true);
        PumpQueue();
    }

	private ASyncWebRequest InitiateRequest(ASFRequestBase a_ASFRequest)
	{

		System.Collections.Hashtable headers = new System.Collections.Hashtable();
		// Date is added in RFC 1123 form ("r") only when Player supplies a valid current UTC time.
		headers.Add("Accept", m_Codec.DefaultStreamType);
		DateTime dateNowUTC;
		if ( Player.TryGetValidNowUTC( out dateNowUTC ) )
		{
			string headerDate = dateNowUTC.ToString("r");
			headers.Add("Date", headerDate);
		}

		byte[] postData = null;
		if (a_ASFRequest.RequestType == ASFRequestType.POST ||
			a_ASFRequest.RequestType == ASFRequestType.POST_SESSION)
		{
			// A null input is encoded as an empty object, so POSTs always carry a body that
			// session signing can cover.
			object input = a_ASFRequest.Input == null ? new object() : a_ASFRequest.Input;
			postData = m_Codec.Encode(input, m_Codec.DefaultStreamType);
			headers.Add("Content-Type", m_Codec.DefaultStreamType);

			if (a_ASFRequest.RequestType == ASFRequestType.POST_SESSION)
			{
				// Must follow encoding, because the signature covers the POST body bytes.
				AddSessionAuthenticationHeader(headers, postData);
			}
		}

		UnityEngine.WWW www = new WWW(new System.Uri(m_ServiceUri, a_ASFRequest.Operation).AbsoluteUri, postData, headers);

		return new ASyncWebRequest(www);
	}

    private void HandleRequestRetryFlow( ASFRequestBase a_ASFRequest, ServerAPI.ServerError a_Error, Action<ASFRequestBase> a_Completed )
    {
        // Worked case: timeouts 1 and 2 retry silently, and the third gives 3 and reaches the
        // popup. A Retry request with no RetryCancel/RetryRestart entry queued keeps retrying
        // silently regardless of the count.
        a_ASFRequest.IncreaseRequestAttempt();

        bool retrySilentlyIfQuick = false;
        if (ServerAPI.EErrorStatus.Error_Timeout == a_Error.Status)
        {
            // In cases of a timeout, we will retry the request automatically a number of times. We will retry silently
            // while it's quick and there are no blocking pending requests that are visible to the user of the game
            if (a_ASFRequest.RequestAttempt < s_MaxRequestAttempts ||
                (a_ASFRequest.ConnectionErrorAction == EConnectionErrorAction.Retry && !HasBlockingQueryQueued()))
            {
                retrySilentlyIfQuick = true;
            }
        }

        if (retrySilentlyIfQuick)
        {
            // a_Completed has not fired, so the request keeps its place at the queue head and
            // nothing behind it runs.
            Request(a_ASFRequest, a_Completed);
        }
        else
        {
            // In other cases of connection errors we will reset the request attempts and display a popup. The request can
            // be repeated or cancelled 
            a_ASFRequest.ResetRequestAttempts();

            System.Action a_RetryOnClick = delegate()
            {
                Request(a_ASFRequest, a_Completed);
            };


            // Cancel completes the request first so the queue advances, then reports
            // Error_RetryCanceled through the request's failure callback and HandleError.
            System.Action a_RetryCancelOnClick = delegate()
            {
                ServerAPI.ServerError serverError = new ServerAPI.ServerError(ServerAPI.EErrorStatus.Error_RetryCanceled, ServerAPI.EErrorCode.Error_RetryCanceled);
                a_Completed(a_ASFRequest);
                HandleError( new ServerAPI.ServerErrorHandler( a_ASFRequest.Failed ), serverError );
            };

            string title = ErrorUtils.GetErrorTitle( a_Error );
            string message = ErrorUtils.GetErrorMessage( a_Error );
            // RetryRestart and Retry both show the retry/quit popup, while RetryCancel adds a
            // cancel path. Continue never enters this flow, because Request checks
            // IsRetryConnectionErrorAction first.
            switch ( a_ASFRequest.ConnectionErrorAction )
            {
	            case EConnectionErrorAction.RetryCancel:
	                ErrorUtils.ShowErrorRetryCancelPopup( title, message, a_RetryOnClick, a_RetryCancelOnClick );
		            break;
	            case EConnectionErrorAction.RetryRestart:
	                ErrorUtils.ShowErrorRetryQuitPopup( title, message, a_RetryOnClick );
		            break;
				case EConnectionErrorAction.Retry:
					ErrorUtils.ShowErrorRetryQuitPopup( title, message, a_RetryOnClick );
					break;
	            default:
		            break;
            }
        }
    }

    private bool HasBlockingQueryQueued()
    {
        foreach ( ASFRequestBase request in m_PendingRequests )
        {
            // Only RetryCancel and RetryRestart count; the scan includes the head entry.
            if ( request.ConnectionErrorAction == EConnectionErrorAction.RetryCancel || request.ConnectionErrorAction == EConnectionErrorAction.RetryRestart  )
            {
                return true;
            }
        }
        return false;
    }

	private void Request(ASFRequestBase a_ASFRequest, Action<ASFRequestBase> a_Completed)
	{
		// If a one of the session calls failed we will not authenticate next calls making them also fail without any reason.
		// We have no application handling function for it and as as a result all other request will fail and the game get stuck.
        if (a_ASFRequest.RequestType == ASFRequestType.POST_SESSION && !Session.Instance.IsAlive)
            return; // skipping call

		m_CurrentRunningRequest = InitiateRequest(a_ASFRequest);
		
		// Running is set only on the first attempt; retries reuse the same object, and the flag
		// stops PumpQueue from starting it again.
		if (a_ASFRequest.Running == false)
			a_ASFRequest.Start();

		// Paired with RequestDone at the start of the completion callback.
		Session.Instance.RequestPending();

		m_CurrentRunningRequest.Run(delegate(UnityEngine.WWW www)
		{
			Session.Instance.RequestDone();

			m_CurrentRunningRequest = null;

			// If Run hands back a WWW that is not done, this reports Error_Timeout.
			ServerAPI.ServerError error = GetErrorStateForRequest(www);

            // Only connection errors under a retry action divert here; server error codes and
            // successes always complete.
            if ( IsRetryConnectionErrorAction ( a_ASFRequest.ConnectionErrorAction ) && error != null && error.IsConnectionError() )
			{
	            HandleRequestRetryFlow( a_ASFRequest, error, a_Completed );
			}
			else
			{
                // Completing before the result is handled dequeues this request, which can start
                // the next one before this request's callbacks run.
                a_Completed(a_ASFRequest);
				
				if (a_ASFRequest.RequestType == ASFRequestType.POST_SESSION)
					Session.Instance.Keep();

				// ASFRequest<T> has its bytes decoded to T; base requests pass the raw bytes to a
				// Success that ignores them.
				if (a_ASFRequest.ResponseContent)
				{
					HandleWWWResultContent(www, error, a_ASFRequest);
				}
				else
				{
					HandleWWWResult(www, error, new System.Action<System.Object>(a_ASFRequest.Success), new ServerAPI.ServerErrorHandler(a_ASFRequest.Failed), a_ASFRequest.ConnectionErrorAction);
				}
			}
		}, 10 * 1000);
	}

    private void QueueRequest(ASFRequestBase a_Request, bool a_IsCriticalRequest = false )
    {
        m_PendingRequests.Enqueue(a_Request);
    }

	private void PumpQueue()
	{
		// Only the head is ever started; a running head is left alone, so pumping while a request
		// is in flight does nothing.
		if(m_PendingRequests.Count > 0)
		{
			ASFRequestBase nextRequest = m_PendingRequests.Peek();

			// If it's a block we remove this request and don't process anything else in the queue
			// until next block request is processed.
			if(nextRequest.RequestType == ASFRequestType.MARKER)
			{
                // DequeueRequest pumps again, so the entry behind the marker is considered in the
                // same call.
                DequeueRequest(nextRequest);
			}
			else if(nextRequest.Running == false)
			{
                Request(nextRequest, delegate (ASFRequestBase completedRequest) 
                {
                    DequeueRequest(completedRequest); 
                });
			}
		}
	}

    private void DequeueRequest(ASFRequestBase a_Request)
    {
        // Removes the head whatever a_Request is; this is the completed request because only the
        // head is ever started.
        m_PendingRequests.Dequeue();
        PumpQueue();
    }

	void AddSessionAuthenticationHeader(System.Collections.Hashtable a_Headers, byte[] a_POST = null)
	{
		// Incremented before use, so the first signed request of a session carries index 1.
		m_SessionRequestIndex++;

		byte[] requestIndex = System.BitConverter.GetBytes(m_SessionRequestIndex);
		// BitConverter uses the machine's byte order; the 4 bytes overwrite positions 12–15.
		requestIndex.CopyTo(m_Authorisation, 12);

		SignatureSHA1Generator generator = new SignatureSHA1Generator(m_SessionKey);

		// HMAC-SHA1 keyed by the session key over the first 16 buffer bytes, then the POST body.
		generator.AddBytes(m_Authorisation, s_SignatureHashOffset);

		if (a_POST != null)
		{
			generator.AddBytes(a_POST);
		}

		byte[] signatureHash = generator.GetSignature().Value;
		// The whole 36-byte buffer, with the signature filled in, is Base64-encoded into the
		// header.
		signatureHash.CopyTo(m_Authorisation, s_SignatureHashOffset);

		a_Headers.Add("Authorization", System.Convert.ToBase64String(m_Authorisation));
	}

	ServerAPI.ServerError GetErrorStateForRequest(WWW a_WWW)
	{
		ServerAPI.ServerError serverError = null;

		if (a_WWW.isDone == false)
		{
			serverError = new ServerAPI.ServerError(ServerAPI.EErrorStatus.Error_Timeout);
		}
		else
		{
			string errorCodeString;

			// A server ASFERRORCODE header takes priority over any transport error; a value that
			// is not an integer becomes Error_InvalidErrorCode.
			if (a_WWW.responseHeaders.TryGetValue("ASFERRORCODE", out errorCodeString))
			{
				int value = 0;
				if (int.TryParse(errorCodeString, out value))
				{
					serverError = new ServerAPI.ServerError(value);
				}
				else
				{
					serverError = new ServerAPI.ServerError(ServerAPI.EErrorStatus.Error_InvalidErrorCode);
				}
			}
			else
			{
                // With no error code header and an empty WWW error, serverError stays null, which
                // means success.
                if ( string.IsNullOrEmpty(a_WWW.error) == false)
                {
	                string serviceUnavailableCode = 503.ToString();
                    // 503 is HTTP Service Unavailable. The error text is checked for a leading 503
                    // first, then the status header for 503 anywhere in it.
                    if (a_WWW.error.StartsWith(serviceUnavailableCode))
                    {
                        serverError = new ServerAPI.ServerError(ServerAPI.EErrorStatus.Error_ServiceUnavailable);
                    }
                    else
                    {
                        // Unity android iOS does not give status code in error message
                        string errorStatusValue = null;
                        // With iOS and Android the "STATUS" has different Case (NULL in dev 4.1f1 Android!!)
                        if (a_WWW.responseHeaders.TryGetValue("STATUS", out errorStatusValue) || a_WWW.responseHeaders.TryGetValue("NULL", out errorStatusValue))
                        {
                            if (errorStatusValue.Contains(serviceUnavailableCode))
                            {
                                serverError = new ServerAPI.ServerError(ServerAPI.EErrorStatus.Error_ServiceUnavailable);
                            }
                        }
                    }

                    // Any other transport error becomes a generic connection error.
                    if (serverError == null)
                    {
                        serverError = new ServerAPI.ServerError(ServerAPI.EErrorStatus.Error_ConnectionError);
                    }
                }
			}
		}

		return serverError;
	}

	void HandleWWWResult(WWW a_WWW, ServerAPI.ServerError a_Error, System.Action<object> a_Success, ServerAPI.ServerErrorHandler a_Failure, EConnectionErrorAction a_ConnectionErrorAction)
	{
		if (a_Error == null)
		{
			// On success, the raw response bytes are passed to a_Success.
			Utils.SafeCall<object>(a_Success, a_WWW.bytes);
		}
		else
		{
			if (a_Error.IsConnectionError())
			{
				switch (a_ConnectionErrorAction)
				{
					// Only Continue reports connection errors here; retry actions were diverted to
					// the retry flow before this point.
					case EConnectionErrorAction.Continue:
						{
							HandleError(a_Failure, a_Error);
							break;
						}

					default:
						{
							break;
						}
				}
			}
			else
			{
				HandleError(a_Failure, a_Error);
			}
		}
	}

	private void HandleError(ServerAPI.ServerErrorHandler a_ErrorHandler, ServerAPI.ServerError a_Error)
	{
		if (a_ErrorHandler != null)
			a_ErrorHandler(a_Error);

		// Errors not marked as accepted also go to ErrorUtils.ProcessRestartError, after the
		// request's own handler has run.
		if (a_Error.IsAccepted() == false)
		{
            ErrorUtils.ProcessRestartError(a_Error, null);
		}
	}

	void HandleWWWResultContent(WWW a_WWW, ServerAPI.ServerError a_Error, ASFRequestBase a_ASFRequest)
	{
		System.Action<System.Object> success = delegate(object output)
		{
			byte[] data = (byte[])output;
			System.Object content = null;
			try
			{
				content = m_Codec.Decode(data, a_ASFRequest.ResponseContentType);
			}
			catch (System.Exception)
			{
				// A decode exception is treated like a null result and becomes
				// Error_InvalidResponse through the request's failure handler.
				content = null;
			}

			if (content != null)
			{
				a_ASFRequest.Success(content);
			}
			else
			{
				HandleError(new ServerAPI.ServerErrorHandler(a_ASFRequest.Failed), new ServerAPI.ServerError(ServerAPI.EErrorStatus.Error_InvalidResponse));
			}
		};
		// The decoding delegate replaces the success callback, so decoding runs only when no error
		// was found.
		HandleWWWResult(a_WWW, a_Error, success, new ServerAPI.ServerErrorHandler(a_ASFRequest.Failed), a_ASFRequest.ConnectionErrorAction);
	}
}
