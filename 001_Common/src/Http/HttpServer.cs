/*
 * Runs a minimal HTTP server on HttpListener, handing every request to a single
 * IHttpRequestHandler and closing the response afterwards. Start registers the URL prefixes,
 * starts the listener and arms one asynchronous accept; each WebRequestCallback completes that
 * accept, re-arms the next one and then calls ProcessRequest, so the accept chain keeps itself
 * going. Stop closes and discards the listener and clears mIsStarted, which makes later callbacks
 * return without re-arming and ends the chain.
 */
using System;
using System.Net;
using System.Threading;
using Common.Logging;
using Common.Utility;

namespace Common.Http
{
  public class HttpServer
  {
    #region Initialization

    public HttpServer()
    {
      mListener = null;
      mIsStarted = 0;
      mRequestHandler = null;
    }

    #endregion

    #region methods

    /// <summary>
    /// A second call while running returns without adding prefixes or replacing the handler; call
    /// Stop first to change either.
    /// </summary>
    public void Start(IHttpRequestHandler pRequestHandler, params string[] pUrlBaseArr)
    {
      if (mIsStarted > 0)
      {
        return;
      }

      // Stop sets the listener to null, so a Start after a Stop builds a fresh listener, while a
      // retry after a failed Start reuses the existing one.
      if (mListener == null)
      {
        mListener = new HttpListener();
      }

      foreach (string lUrlBase in pUrlBaseArr)
      {
        mListener.Prefixes.Add(lUrlBase);
      }

      mRequestHandler = pRequestHandler;

      mListener.Start();

      // Counted as started only once the listener runs, so a failed Start can be tried again.
      Interlocked.Increment(ref mIsStarted);

      if (cLog.IsInfoEnabled)
      {
        // Builds the quoted prefix list for the log line; for prefixes a and b the loop yields `
        // "a" , "b"`.
        string lPrefixesStr = "";
        foreach (string lPrefix in pUrlBaseArr)
        {
          if (lPrefixesStr.Length > 0) lPrefixesStr += " ,";
          lPrefixesStr += " \"" + lPrefix + "\"";
        }

        cLog.Info("HttpListener started on URL prefix(es)" + lPrefixesStr);
      }

      mListener.BeginGetContext(new AsyncCallback(WebRequestCallback), mListener);
    }

    public void Stop()
    {
      if (mIsStarted == 0 || mListener == null)
      {
        return;
      }

      mListener.Close();
      mListener = null;
      Interlocked.Exchange(ref mIsStarted, 0);

      if (cLog.IsInfoEnabled)
      {
        cLog.Info("HttpListener stopped");
      }
    }

    #endregion

    #region event handlers

    /// <summary>
    /// The early returns leave the accept chain un-armed, which is how Stop ends it. Exceptions are
    /// logged here rather than propagated out of the async callback.
    /// </summary>
    protected void WebRequestCallback(IAsyncResult result)
    {
      if (mIsStarted == 0)
      {
        return;
      }

      if (mListener == null)
      {
        return;
      }

      try
      {
        HttpListenerContext lContext;
        try
        {
          lContext = mListener.EndGetContext(result);
        }
        finally
        {
          // The next accept is queued before this request is processed, so further requests are
          // taken while the handler runs, and also after an accept that failed.
          mListener.BeginGetContext(new AsyncCallback(WebRequestCallback), mListener);
        }

        ProcessRequest(lContext);
      }
      catch (Exception lEx)
      {
        cLog.Error("WebRequestCallback() exception", lEx);
      }
    }

    /// <summary>
    /// The status is preset to 200 so a handler that never sets one still answers 200; with no
    /// handler the answer is 404, and a handler exception is logged and turned into 400. The
    /// finally block closes the response in every case, so handlers must not rely on writing to it
    /// after returning.
    /// </summary>
    protected virtual void ProcessRequest(HttpListenerContext pContext)
    {
      HttpListenerResponse lResponse = null;

      try
      {
        lResponse = pContext.Response;
        lResponse.StatusCode = 200;

        if (mRequestHandler != null)
        {
          mRequestHandler.Handle(pContext);
        }
        else
        {
          lResponse.StatusCode = 404;
        }
      }
      catch (Exception lEx)
      {
        cLog.Error("ProcessRequest() exception", lEx);
        lResponse.StatusCode = 400;
      }
      finally
      {
        if (lResponse != null)
        {
          lResponse.Close();
        }
      }
    }

    #endregion

    #region data

    private static readonly ILog cLog = LogFactory.GetLogger(typeof(HttpServer));

    private const int cChunkSize = 512000;

    private HttpListener mListener;
    private int mIsStarted;

    private IHttpRequestHandler mRequestHandler;

    #endregion
  }
}
