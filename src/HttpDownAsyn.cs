/*
 * Downloads one URL to a local file asynchronously and reports progress through events.
 * StartDownload works out the target path, builds the request with an optional proxy and byte
 * range, and opens the file. It then starts the wait for the response and registers a one-shot
 * thread-pool timer that aborts the request after RequestTimeout. RespCallback reads the status
 * and lengths, raises OnReceiveHttpResponse and starts a chain of reads; each ReadCallBack writes
 * one chunk and starts the next, until an empty read closes the file and raises OnHttpDone.
 * StopDownload closes and clears the shared myRequestState, and the callbacks return early once
 * its request is cleared.
 */
using System;
using System.Net;
using System.IO;
using System.Windows.Forms;

namespace SolvoRio.Online_Service.Webservice_Controller 
{  
/// <summary>
/// Signature of all HttpDownAsyn events.
/// </summary>
public delegate void CommonDelegate(object sender, HttpEventArgs e);

/// <summary>
/// One argument type serves every event: SockMsg is always set, ByteRecv only for received data,
/// the lengths and canResume only for the response event, and Response only for web errors.
/// </summary>
public class HttpEventArgs : EventArgs 
{ 
	private string msg; 
	private double byteRecv;
	public long CurrentContentLen;
	public long TotalContentLen;
	public WebResponse Response;
	public bool canResume = false;
	public HttpEventArgs(string msg) 
	{ 
		this.msg = msg; 
	} 
	public string SockMsg 
	{ 
		get { return msg; } 
		set { msg = value; } 
	} 
	public double ByteRecv
	{
		get { return byteRecv; }
		set { byteRecv = value; }
	}
} 

/// <summary>
/// Carries everything the callbacks need through AsyncState; StopDownload nulls its fields, and the
/// callbacks check request for null to detect a stopped download.
/// </summary>
public class RequestState 
{ 
	/// <summary>
	/// The reads pass HttpDownAsyn.BUFFER_SIZE as the count into this buffer, so the two constants
	/// must stay equal, because a count larger than the buffer makes BeginRead throw.
	/// </summary>
	const int BUFFER_SIZE = 1024; 
	public byte[] BufferRead; 
	public HttpWebRequest request; 
	public HttpWebResponse response; 
	public Stream streamResponse; 
	public FileStream file;
	public bool canResume = false;

	
	public RequestState() 
	{
		BufferRead = new byte[BUFFER_SIZE];
		request = null; 
		streamResponse = null; 
	}
}

public class HttpDownAsyn
{ 
	internal const int BUFFER_SIZE = 1024;
	public event CommonDelegate OnHttpDone;
	public event CommonDelegate OnHttpError;
	public event CommonDelegate OnReceiveData;
	public event CommonDelegate OnReceiveHttpResponse;
	/// <summary>
	/// 10*60*1000 ms is ten minutes; the timer covers only the wait for the response, not the reads
	/// of the body.
	/// </summary>
	internal int DefaultTimeout = 10*60*1000;
	internal RequestState myRequestState=null;

	#region 申明成员变量
	internal string _httpUrl="";
	internal string _downloaddir=@"C:\";
	internal string _filename="";
	internal string _fullfilename="";
	internal int _startPos=0;
	internal int _endPos=0;
	#endregion
	
	public string URL
	{
		set
		{
			_httpUrl  = value;
		}
	}
	public string DownloadPath
	{
		set
		{
			_downloaddir  = value;
		}
	}
	public string FileName
	{
		get
		{
			return _filename;
		}
		set
		{
			_filename=value;
		}
	}

	public string FullFileName
	{
		get
		{
			return _fullfilename;
		}
	}

	public int RequestTimeout
	{
		get { return DefaultTimeout; }
		set { DefaultTimeout = value; }
	}

	public string ProxyURL = "";

	/// <summary>
	/// HttpDownAsyn的构造函数
	/// </summary>
	public HttpDownAsyn() {  } 

	/// <summary>
	/// 设置下载的范围
	/// </summary>
	/// <param name="StartPos">开始</param>
	/// <param name="EndPos">结束</param>
	public void SetRange(int StartPos,int EndPos)
	{
		// Both ends are inclusive byte offsets, so 0 and 1023 ask for the first 1024 bytes; the
		// range is sent only when the end is above 0.
		_startPos=StartPos;
		_endPos=EndPos;
	}

	private WebProxy SetProxy(string ProxyUrl)
	{
		WebProxy myProxy = new WebProxy();
		// A malformed address makes the Uri constructor throw, and StartDownload reports that
		// through OnHttpError.
		myProxy.Address = new Uri(ProxyUrl);  
		return myProxy;
	}

	private void GetFileName()
	{
		// With no name set, the text after the URL's last '/' is used, query string and all, so
		// …/files/a.zip gives a.zip; a URL ending in '/' leaves an empty name.
		if (_filename.Equals(""))
		{
			int i = _httpUrl.LastIndexOf("/");
			if (i>-1)
			{
				_filename = _httpUrl.Substring(i+1);
				
			}
		}
		
		// Example: directory @"C:\" and name "data.zip" give "C:\\data.zip.jdw", which the Replace
		// below collapses to "C:\data.zip.jdw"; the first character is left out of it, so that a
		// network path keeps its leading "\\". The ".jdw" suffix is always appended.
		_fullfilename = _downloaddir + @"\"+this._filename + ".jdw";

		_fullfilename = _fullfilename.Substring(0, 1) + _fullfilename.Substring(1).Replace(@"\\",@"\");
	}

	public void StopDownload()
	{
		try 
		{

			if(myRequestState!=null) 
			{
				if (myRequestState.response!=null)
				{
					myRequestState.response.Close();
					myRequestState.response = null;
				}
				if (myRequestState.streamResponse!=null)
				{
					myRequestState.streamResponse.Close();
					myRequestState.streamResponse = null;
				}
				if (myRequestState.request!=null)
				{
					myRequestState.request.Abort();
					myRequestState.request = null;
				}

				if (myRequestState.file!=null)
				{
					myRequestState.file.Close();
					myRequestState.file=null;
				}
			}
			myRequestState = null;
		}
		catch (Exception Err )
		{
			HttpEventArgs e = new HttpEventArgs("StartDownload " + Err.Message + Err.Source);
			if (OnHttpError!=null) OnHttpError(this,e);
	
		}
		finally 
		{
			myRequestState = null;
		}
	}

	/// <summary>
	/// 开始下载
	/// </summary>
	public void StartDownload() 
	{ 
		HttpWebRequest webRequest=null; 
		try 
		{ 
			// This must run before the FileStream below, which opens _fullfilename.
			GetFileName();
			webRequest = (HttpWebRequest)WebRequest.Create(_httpUrl);

			if (!(this.ProxyURL.Equals("")))
				webRequest.Proxy = this.SetProxy(ProxyURL);

			if (_endPos > 0)
				webRequest.AddRange(_startPos, _endPos);

			myRequestState = new RequestState();
			myRequestState.request= webRequest; 
			// FileMode.Create empties any file already at that path, and writing starts at its
			// beginning even when a range was asked for.
			myRequestState.file = new FileStream(_fullfilename, FileMode.Create, FileAccess.Write, FileShare.None);
			
			// Download waits for the file on the calling thread, a UI thread too. Mono's request
			// posts its callbacks to that thread's synchronization context, so it starts without one.
			System.Threading.SynchronizationContext context = System.Threading.SynchronizationContext.Current;
			System.Threading.SynchronizationContext.SetSynchronizationContext(null);
			try
			{
				IAsyncResult result = webRequest.BeginGetResponse(new AsyncCallback(RespCallback), myRequestState);
				// This is a one-shot wait: if the response arrives first, TimeoutCallback still
				// runs once, with timedOut false, and does nothing.
				System.Threading.ThreadPool.RegisterWaitForSingleObject(result.AsyncWaitHandle, new System.Threading.WaitOrTimerCallback(TimeoutCallback), webRequest, DefaultTimeout, true);
			}
			finally
			{
				System.Threading.SynchronizationContext.SetSynchronizationContext(context);
			}

		} 
		catch (WebException webEx) 
		{
			HttpEventArgs e = new HttpEventArgs(webEx.Message  +"\n" + webEx.Status);
			if (webRequest!=null) webRequest.Abort();

			e.Response = webEx.Response;
			if (OnHttpError!=null) OnHttpError(this,e);
			
		}
		catch (Exception Err )
		{
			HttpEventArgs e = new HttpEventArgs(Err.Message + "\n");
			if (OnHttpError!=null) OnHttpError(this,e);
			
		} 
	} 
	// Abort the request if the timer fires.
	private void TimeoutCallback(object state, bool timedOut) 
	{
		
		if (timedOut)
		{
			HttpWebRequest request = state as HttpWebRequest;
			if (request != null) 
			{
				// The pending response wait then normally ends in RespCallback with a WebException
				// that reports its own error, so a timeout can raise OnHttpError twice.
				request.Abort();
				HttpEventArgs e = new HttpEventArgs("Time out waiting for response.");
				if (OnHttpError!=null) OnHttpError(this,e);
				

			}
		}
	}

	private void RespCallback(IAsyncResult asynchronousResult) 
	{ 
		try
		{
			RequestState state = (RequestState) asynchronousResult.AsyncState; 
			HttpWebRequest request = state.request; 
			// After an abort, Mono may call back only once StopDownload has let the request go:
			// the download is over and nothing is left to end.
			if (request == null) return;
			state.response = (HttpWebResponse) 
				request.EndGetResponse(asynchronousResult); 

			foreach (string key in state.response.Headers.AllKeys)
			{
				System.Console.WriteLine(key + " : " + state.response.Headers[key]);
			}

			// 206 Partial Content means the server honoured the range; any other success status
			// sends the whole body.
			state.canResume = (state.response.StatusCode == System.Net.HttpStatusCode.PartialContent);
			long ContentLength = state.response.ContentLength;
			long fileLength = 0;

			if (state.canResume) 
			{
				// For example, "bytes 0-1023/5000" gives 5000 as TotalContentLen while
				// CurrentContentLen is 1024.
				string ContentRange = state.response.Headers["Content-Range"];
				int i = ContentRange.LastIndexOf("/");
				if (i > -1)
				{
					fileLength = System.Convert.ToInt32(ContentRange.Substring(i+1));
				}
			}
			else
			{
				state.file.Position=0;
				// ContentLength is -1 when the server sends no length, and that value passes into
				// both lengths.
				fileLength = ContentLength;
			}

			HttpEventArgs e = new HttpEventArgs("Received Response");
			e.canResume = state.canResume;
			e.CurrentContentLen = ContentLength;
			e.TotalContentLen = fileLength;

			if (OnReceiveHttpResponse!=null) OnReceiveHttpResponse(this,e);

			Stream streamResponse = state.response.GetResponseStream();

			state.streamResponse = streamResponse;

			streamResponse.BeginRead(state.BufferRead, 0, BUFFER_SIZE, new AsyncCallback(ReadCallBack), state); 
		}
		catch (WebException webEx) 
		{
			HttpEventArgs e = new HttpEventArgs("RespCallback Exception raised!\n" + webEx.Message + "\n" + webEx.Status);
			e.Response = webEx.Response;
			StopDownload();
			if (OnHttpError!=null) OnHttpError(this,e);
		}
	} 

	private void ReadCallBack(IAsyncResult asyncResult) 
	{
		try 
		{
			RequestState state = (RequestState)asyncResult.AsyncState; 
			// As in RespCallback: a read that ends after StopDownload has nothing left to do.
			if (state.request == null) return;
			Stream responseStream = state.streamResponse; 
			int read = responseStream.EndRead( asyncResult );

			if (read > 0) 
			{ 
				HttpEventArgs e = new HttpEventArgs("Received data");
				e.ByteRecv = read;
				// Handlers hear of the chunk before it is written to the file.
				if (OnReceiveData!=null) OnReceiveData(this, e);
				state.file.Write(state.BufferRead,0,read);
				// The next read starts only after this chunk is written, so one read is
				// outstanding at a time and the single buffer is never filled by two reads at
				// once.
				responseStream.BeginRead( 
					state.BufferRead, 0, BUFFER_SIZE, 
					new AsyncCallback(ReadCallBack), state); 
				return; 
			} 
			else 
			{ 
				responseStream.Close(); 
				state.file.Close();
				state.file=null;


				HttpEventArgs e = new HttpEventArgs("Done");
				if (OnHttpDone!=null) OnHttpDone(this,e);
				

			} 
		}
		catch (WebException webEx) 
		{
			HttpEventArgs e = new HttpEventArgs("RespCallback Exception raised!\n" + webEx.Message + "\n" + webEx.Status);
			e.Response = webEx.Response;
			StopDownload();
			if ( OnHttpError != null) OnHttpError(this,e);
		}
		catch (Exception Err)
		{
			// A file that can't be written (a full disk), or StopDownload closing the stream and
			// the file while a read is under way; a stopped download ends quietly.
			if (((RequestState)asyncResult.AsyncState).request == null) return;
			HttpEventArgs e = new HttpEventArgs("ReadCallBack " + Err.Message + "\n");
			StopDownload();
			if (OnHttpError!=null) OnHttpError(this,e);
		}
	}

}

}
