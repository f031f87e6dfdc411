using System;
using System.IO;
using System.Collections;
using System.Net;
using Rennonor.Diagnostics;
using Rennonor.Collections; // ByteBuilder

namespace Rennonor.Web
{
	public class BackgroundRequest    
	{
		/// <summary>
		/// Must equal RequestState.BUFFER_SIZE, which sizes bufferRead. A larger value here would
		/// ask BeginRead for more bytes than the buffer holds.
		/// </summary>
		protected const int BUFFER_SIZE = 1024;
		private string m_url;
		private static Hashtable m_outstandingRequests;

		public delegate void RequestCompleteHandler(bool status, System.IO.Stream responseStream);
		/// <summary>
		/// Occurs when the request has completed (failure or success depending upon the status field).
		/// </summary>
		public event RequestCompleteHandler RequestComplete;
		
		public BackgroundRequest()
		{
			if(m_outstandingRequests == null) m_outstandingRequests = new Hashtable();
		}
		
		public void BeginRequest(string url) 
		{
		    // Create a new state object for this request.  This object
		    // stores the request object and the result.
			bool duplicateRequest = false;
			RequestState state = new RequestState();
			state.Completed += new RequestState.CompletedHandler(RequestState_Completed);
		    m_url = url;	
			
			// synchronize - if there is an outstanding request then just add a Completed handler to that
			// RequestState object - don't start another identical BeginGetResponse
			lock(m_outstandingRequests)
			{	
			    // Lookup and insert share one lock, so at most one BeginGetResponse runs per URL
			    // string. Keys compare exactly, so URLs differing only in case are fetched
			    // separately. A finished entry is left holding null, which reads here as no
			    // request.
			    RequestState outstanding = (RequestState)m_outstandingRequests[m_url];
			    if(outstanding != null)
			    {
						// there's an identical request in flight already, so don't start another.
					duplicateRequest = true;
					// This instance's handler joins the running request and gets its result. The
					// state created above is then never used.
					outstanding.Completed += new RequestState.CompletedHandler(RequestState_Completed);
			    }
			    else m_outstandingRequests[m_url] = state;
			}
			// don't need the synch lock any more...
			
			// there wasn't an outstanding request - so start one
			if(!duplicateRequest)
			{
				WebRequest request = WebRequest.Create(m_url);
				request.Proxy = WebProxy.GetDefaultProxy(); // enable proxy auth

				// Store the request in the request state object.
				state.request = request;
				
				// From the WebRequest.Create call, keep chaining in the
				// asynchronous calls.
				request.BeginGetResponse(new AsyncCallback(RespCallback), state);
			}
		}
		
		private void RespCallback(IAsyncResult asynchronousResult)
		{
			// State of request is asynchronous.
			RequestState myRequestState = (RequestState) asynchronousResult.AsyncState;
		    try 
			{
				myRequestState.response = myRequestState.request.EndGetResponse(asynchronousResult);
				// Read the response into a Stream object.
				Stream responseStream = myRequestState.response.GetResponseStream();
				myRequestState.responseStream = responseStream;		
				// Begin reading the contents of the response.
				responseStream.BeginRead(myRequestState.bufferRead, 0, BUFFER_SIZE, new AsyncCallback(ReadCallBack),myRequestState);
				return;					
			} 
			catch(Exception ex)
			{
				Log.Error("Async IO read failure for {0}, {1}", this.m_url, ex.Message);
				if(myRequestState.response != null) myRequestState.response.Close();
				lock(m_outstandingRequests)
				{
					m_outstandingRequests[m_url] = null;
				}
				myRequestState.OnComplete(false);
			}
			
		}
		
		private void ReadCallBack(IAsyncResult asyncResult)
		{
		    bool rc = false;
			 RequestState myRequestState = (RequestState) asyncResult.AsyncState;
             try
			 {
				Stream responseStream = myRequestState.responseStream;
				int read = responseStream.EndRead( asyncResult );
				// Keep reading until the end of the response.
				if(read > 0)
				{
					myRequestState.requestData.Append(myRequestState.bufferRead, read);
					responseStream.BeginRead(myRequestState.bufferRead, 
						0, BUFFER_SIZE, 
						new AsyncCallback(ReadCallBack), myRequestState);
					return;
				}
				else
				{
				    rc = true;
				    responseStream.Close();
				    lock(m_outstandingRequests)
				    {
					// Cleared before the handlers run, so a handler that requests the same URL
					// again starts a new download instead of joining this finished one.
					m_outstandingRequests[m_url] = null;
				    }
				    myRequestState.OnComplete(rc);
				}
			}
			catch (Exception) 
			{
				myRequestState.responseStream.Close();
		    lock(m_outstandingRequests)
		    {
			m_outstandingRequests[m_url] = null;
		    }
				myRequestState.OnComplete(false);
			} 
		}
		
		/// <summary>
		/// HTTPRequest state object - GETs the URL and stores the response status and the response body
		/// <para>Fires a callback to all registerd observers once complete</para>
		/// </summary>
		private class RequestState
		{
			public delegate void CompletedHandler(bool success, RequestState state);
			public event CompletedHandler Completed;
		
			private const int BUFFER_SIZE = 1024;
		    public ByteBuilder requestData;     // Store the Data received from the server.
		    public byte[] bufferRead;           // Read Buffer
		    public WebRequest request;          // Request object for the URL.
		    public WebResponse response;        // Actual Response object to the URL request.
		    public Stream responseStream;       // Streaming response data.
			
			public RequestState()
		    {
			bufferRead = new byte[BUFFER_SIZE];
			requestData = new ByteBuilder();
			request = null;
			responseStream = null;
		    }
			
			public void OnComplete(bool success)
			{
				if (Completed != null)
				{
					Completed(success, this);
				}
			}
		}	
		
		private void RequestState_Completed(bool status, RequestState state)
		{
			// Runs on the thread that completes the asynchronous I/O, not the caller's, so Windows
			// Forms handlers have to marshal back to the UI thread themselves.
			if(RequestComplete != null)
			{	
				if(state != null)
				{
					// pass on whatever data was received
					byte[] buf = state.requestData.Bytes;
					int bufLen = state.requestData.Length;
					// Each handler, including those merged from duplicate requests, gets its own
					// stream over the received bytes, and only the first Length bytes are exposed.
					// On failure the stream holds whatever arrived, possibly nothing.
					Stream resp = new MemoryStream(buf, 0, bufLen);
					RequestComplete(status, resp);
				}
				else
				{	// no state - no data
					RequestComplete(status, null);
				}
			}
		}
	}
}
