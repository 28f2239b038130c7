#pragma warning disable 1591

namespace Chilkat {
	using System;
	using System.Runtime.InteropServices;
	using System.Security.Permissions;

	/// <summary>
	/// <para>Used to check for cancellation in async tasks and to provide functionality for firing progress events from the background thread.</para>
	/// 
	/// <para><b>Note:</b> This is an "inert" class that is explicitly not intended for end-users.</para>
	/// </summary>		
	public class Task : Chilkat.CkObject
	{
	
		/// <summary>
		/// Both constructors set this to true, so every Task frees its handle exactly once, either
		/// through its owner's dispose or through the finalizer.
		/// </summary>
		private bool m_needDisposal;
		private IntPtr m_pObj;
		
		/// <summary>
		/// Every import names the same native library, so it must ship with the app under this
		/// exact name. A missing library surfaces as DllNotFoundException on the first call,
		/// including the constructor.
		/// </summary>
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern IntPtr CkTaskU_Create2W(int bCallbackOwned);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern void CkTaskU_DisposeW(IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern IntPtr CkTaskU_debugLogFilePathW(IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern void CkTaskU_putDebugLogFilePathW(IntPtr pObj, string newVal);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkTaskU_getFinishedW(IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkTaskU_getHeartbeatMsW(IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern void CkTaskU_putHeartbeatMsW(IntPtr pObj, int newVal);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkTaskU_getInertW(IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkTaskU_getKeepProgressLogW(IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern void CkTaskU_putKeepProgressLogW(IntPtr pObj, int newVal);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern IntPtr CkTaskU_lastErrorHtmlW(IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern IntPtr CkTaskU_lastErrorTextW(IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern IntPtr CkTaskU_lastErrorXmlW(IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkTaskU_getLastMethodSuccessW(IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern void CkTaskU_putLastMethodSuccessW(IntPtr pObj, int newVal);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkTaskU_getLiveW(IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkTaskU_getPercentDoneW(IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkTaskU_getProgressLogSizeW(IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern IntPtr CkTaskU_resultErrorTextW(IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern IntPtr CkTaskU_resultTypeW(IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern IntPtr CkTaskU_statusW(IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkTaskU_getStatusIntW(IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkTaskU_getTaskIdW(IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkTaskU_getTaskSuccessW(IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern IntPtr CkTaskU_userDataW(IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern void CkTaskU_putUserDataW(IntPtr pObj, string newVal);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkTaskU_getVerboseLoggingW(IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern void CkTaskU_putVerboseLoggingW(IntPtr pObj, int newVal);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern IntPtr CkTaskU_versionW(IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkTaskU_CancelW(IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern void CkTaskU_ClearProgressLogW(IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkTaskU_CopyResultBytesW(IntPtr pObj, IntPtr pRetVal);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkTaskU_GetResultBoolW(IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkTaskU_GetResultBytesW(IntPtr pObj, IntPtr pRetVal);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkTaskU_GetResultIntW(IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern IntPtr CkTaskU_getResultStringW(IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern IntPtr CkTaskU_progressInfoNameW(IntPtr pObj, int index);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern IntPtr CkTaskU_progressInfoValueW(IntPtr pObj, int index);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern void CkTaskU_RemoveProgressInfoW(IntPtr pObj, int index);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkTaskU_RunW(IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkTaskU_RunSynchronouslyW(IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkTaskU_SaveLastErrorW(IntPtr pObj, string path);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern void CkTaskU_SleepMsW(IntPtr pObj, int numMs);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkTaskU_WaitW(IntPtr pObj, int maxWaitMs);
	

		/// <summary>
		///  Default Constructor
		/// </summary>
		public Task() 
		{
			// Passes 1 for bCallbackOwned. Every bool crossing this interop boundary is an int,
			// with 1 meaning true.
			m_pObj = CkTaskU_Create2W(1);
			m_needDisposal = true;
		}

		/// <summary>
		/// Wraps a handle that already exists and takes ownership of it. disposeUnmanaged will pass
		/// this pointer to CkTaskU_DisposeW, so the caller must not free it separately, and two
		/// Task objects must not wrap the same pointer.
		/// </summary>
		public Task(IntPtr p)
		{
			m_pObj = p;
			m_needDisposal = true;
		}

		/// <summary>
		/// Called when the object is being disposed by its owner.
		/// </summary>
		protected override void disposeUnmanaged() 
		{
			// Clearing the flag first makes a second call a no-op. An explicit dispose followed by
			// the finalizer therefore does not free the native object twice.
			if (m_needDisposal) {
				m_needDisposal = false;
				// The pointer is copied and the field zeroed before the native free, so the field
				// never holds a pointer to freed memory. After disposal getImpl returns
				// IntPtr.Zero.
				IntPtr tmp = m_pObj;
				m_pObj = IntPtr.Zero;
				CkTaskU_DisposeW(tmp);
			}
		}

		/// <summary>
		///  Destructor
		/// </summary>
		~Task()
		{
			// Runs on the finalizer thread when the owner never disposed the object. The
			// m_needDisposal guard keeps this from repeating a free that already happened.
			disposeUnmanaged();
		}

		/// <summary>
		/// For internal use only.
		/// </summary>
		public IntPtr getImpl()
		{
			// Returns the raw handle without transferring ownership. The value is IntPtr.Zero once
			// disposeUnmanaged has run, and callers must not dispose it themselves.
			return m_pObj;
		}

		/// <summary>
		/// Full path to the log file that is created for this individual background task.
		/// For example, a CkSocketU has tasks such as ConnectAsync, AcceptNextConnectionAsync,
		/// ReceiveBytesAsync, etc. Each task has a log file for the last run. This
		/// background logging can be useful when troubleshooting an issue.
		/// This property only has an affect (i.e. no background task logs will be sent to 
		/// files) if the global DebugLogFilePath (i.e. ChilkatGlobal.DebugLogFilePath) has a 
		/// non-empty value.
		/// 
		/// Normally, the DebugLogFilePath for the object's task is the same path with "task.log" appended.
		/// For example...
		/// 
		/// <pre>
		/// // Suppose we want to asynchronously wait for the next connection and
		/// // specify a log file for debugging...
		/// 
		/// ChilkatGlobal global = new ChilkatGlobal();
		/// 
		/// global.DebugLogFilePath = "qa_output/MyLog.txt";
		/// 
		/// // The above causes the log file for background tasks that are created later to be:
		/// // "qa_output/MyLogtask.log"
		/// 
		/// CkSocketU socket = new CkSocketU();
		/// 
		/// Task task = socket.AcceptNextConnectionAsync(0);
		/// 
		/// if (task == null) {
		/// print "No task object returned: " + socket.LastErrorText;
		/// return;
		/// }
		/// 
		/// // The task log file is now "qa_output/MyLogtask.log"
		/// 
		/// // Begin running in the background...
		/// task.Run();
		/// 
		/// // See the log file while it is running...
		/// print task.DebugLogFilePath;
		/// 
		/// // See if the accept task has finished...
		/// while (!task.Finished) {
		/// // It's running in the background, so... do other important stuff.
		/// }
		/// 
		/// bool success = task.LastMethodSuccess;
		/// if (success) {
		/// print "Connected to client IP: " + socket.ReceivedFromIpAddress;
		/// }
		/// else {
		/// print task.LastErrorText;
		/// }
		/// 
		/// </pre>
		/// </summary>
		public string DebugLogFilePath {
			get {
				IntPtr ptr = CkTaskU_debugLogFilePathW(m_pObj);
				// The native call returns a pointer, and ckFromUni turns it into the managed
				// string that is returned.
				return ckFromUni(ptr);
			}
			set {
				// CharSet.Unicode marshals the managed string to the native side as UTF-16.
				CkTaskU_putDebugLogFilePathW(m_pObj, value);
			}
		}
		/// <summary>
		/// If true, it means the async task has successfully finished. 
		/// This property value will remain true while the task remains in memory, even if the object that
		/// created it is no longer in memory.
		/// </summary>
		public bool Finished {
			get {
				int v = CkTaskU_getFinishedW(m_pObj);
				// The native side reports bools as ints, and any nonzero value counts as true.
				if (v == 0) { return false; }
				return true;
			}
		}
		/// <summary>
		/// The minimum time in milliseconds between heartbeat callbacks.
		/// </summary>
		public int HeartbeatMs {
			get {
				// Gives the minimum interval in milliseconds between heartbeat callbacks.
				return CkTaskU_getHeartbeatMsW(m_pObj);
			}
			set {
				CkTaskU_putHeartbeatMsW(m_pObj, value);
			}
		}
		/// <summary>
		/// If true, then the running task does not have the capability to send events
		/// to the main thread for things such as CallbackMethod invocations, heartbeats, or progress monitoring.
		/// </summary>
		public bool Inert {
			get {
				int v = CkTaskU_getInertW(m_pObj);
				if (v == 0) { return false; }
				return true;
			}
		}
		/// <summary>
		/// Indicates if the progress log is kept. If true, then all progress logs are accumulated
		/// for the life of the task and are available in the ProgressInfoName and ProgressInfoValue properties.
		/// This property is intended for debugging only. It not recommended to leave this property
		/// is equal to true.
		/// </summary>
		public bool KeepProgressLog {
			get {
				int v = CkTaskU_getKeepProgressLogW(m_pObj);
				if (v == 0) { return false; }
				return true;
			}
			set {
				// Maps true to 1 and false to 0 for the native int parameter.
				CkTaskU_putKeepProgressLogW(m_pObj, value ? 1 : 0);
			}
		}
		/// <summary>
		/// Detailed information about the last method call. Includes information
		/// such as the URL accessed and the HTTP header data. If the networking final
		/// response contains XML, then the XML and HTTP header are cleanly formatted
		/// with appropriate CR and LF characters.
		/// </summary>
		public string LastErrorHtml {
			get {
				IntPtr ptr = CkTaskU_lastErrorHtmlW(m_pObj);
				return ckFromUni(ptr);
			}
		}
		/// <summary>
		/// Detailed information about the last method call. Includes information
		/// such as the URL accessed and the HTTP header data. If the networking final
		/// response contains XML, then the XML and HTTP header are cleanly formatted
		/// with appropriate CR and LF characters.
		/// </summary>
		public string LastErrorText {
			get {
				IntPtr ptr = CkTaskU_lastErrorTextW(m_pObj);
				return ckFromUni(ptr);
			}
		}
		/// <summary>
		/// Detailed information about the last method call. Includes information
		/// such as the URL accessed and the HTTP header data. If the networking final
		/// response contains XML, then the XML and HTTP header are cleanly formatted
		/// with appropriate CR and LF characters.
		/// </summary>
		public string LastErrorXml {
			get {
				IntPtr ptr = CkTaskU_lastErrorXmlW(m_pObj);
				return ckFromUni(ptr);
			}
		}
		/// <summary>
		/// If a method returned an object handle, or was expected to return an object handle,
		/// this property indicates if the method succeeded or not. It is possible for a method's primary
		/// return value to be an empty string or null, and the LastMethodSuccess be equal to true.
		/// A method call could succeed (and LastMethodSuccess=true), but still return a NULL or empty string. 
		/// Other methods might fail (and LastMethodSuccess=false), and return a non-NULL empty string. 
		/// 
		/// 
		/// Note: Typically, the LastErrorText property is checked only if
		/// a method call returns a NULL object, or if the method's primary
		/// return value is a string and it is NULL or empty. The reason is that these types
		/// of methods are more-highly likely to fail because there is no way of giving these
		/// methods a return value that can be used to distinguish technical success (or failure).
		/// 
		/// For example, a connection might fail causing a method that normally returns
		/// a string to return a NULL. However, that same method might
		/// return the empty string if the execution was completely successful (and technical failure conditions are not available).
		/// </summary>
		public bool LastMethodSuccess {
			get {
				int v = CkTaskU_getLastMethodSuccessW(m_pObj);
				if (v == 0) { return false; }
				return true;
			}
			set {
				// Maps true to 1 and false to 0, the same encoding the getter reads back.
				CkTaskU_putLastMethodSuccessW(m_pObj, value ? 1 : 0);
			}
		}
		/// <summary>
		/// True if the task is running (or ready to run), or False if the task has finished or if the owning object no longer exists.
		/// </summary>
		public bool Live {
			get {
				int v = CkTaskU_getLiveW(m_pObj);
				if (v == 0) { return false; }
				return true;
			}
		}
		/// <summary>
		/// The percent done information (0 to 100). This is 10 if the "DownloadContent" progress event has PercentDone=10. This is
		/// 50 if the "WaitForIndefinite" progress event has PercentDone=50. If the progress monitor callback has not been called,
		/// then the value of this property is 0.
		/// </summary>
		public int PercentDone {
			get {
				return CkTaskU_getPercentDoneW(m_pObj);
			}
		}
		/// <summary>
		/// The number of log information in the progress log.
		/// </summary>
		public int ProgressLogSize {
			get {
				return CkTaskU_getProgressLogSizeW(m_pObj);
			}
		}
		/// <summary>
		/// The error text generated if the task failed.
		/// </summary>
		public string ResultErrorText {
			get {
				IntPtr ptr = CkTaskU_resultErrorTextW(m_pObj);
				return ckFromUni(ptr);
			}
		}
		/// <summary>
		/// Indicates the type of return value that can be returned by calling GetResultBool, GetResultInt, GetResultString, or
		/// GetResultBytes. The possible types returned are:
		///  "Bool" - boolean
		///  "Int" - int
		///  "String" - string
		///  "Bytes" - binary data
		/// </summary>
		public string ResultType {
			get {
				IntPtr ptr = CkTaskU_resultTypeW(m_pObj);
				return ckFromUni(ptr);
			}
		}
		/// <summary>
		/// The task status information.
		/// </summary>
		public string Status {
			get {
				IntPtr ptr = CkTaskU_statusW(m_pObj);
				return ckFromUni(ptr);
			}
		}
		/// <summary>
		/// Set the TaskStatus property directly when in the callback so that current status
		/// can be monitored from outside the background thread. For example, in the HeartbeatEvent,
		/// calling TaskStatus.StatusInt = 100 sets the status to be equal to 100 so that it can be
		/// checked externally.
		/// </summary>
		public int StatusInt {
			// Read-only here; the value is set from inside a callback, on the native side.
			get {
				return CkTaskU_getStatusIntW(m_pObj);
			}
		}
		/// <summary>
		/// A unique ID automatically assigned to the task.
		/// </summary>
		public int TaskId {
			get {
				return CkTaskU_getTaskIdW(m_pObj);
			}
		}
		/// <summary>
		/// Indicates if the task succeeded or failed. If failed, the LastErrorText should contain information about the failure.
		/// </summary>
		public bool TaskSuccess {
			get {
				int v = CkTaskU_getTaskSuccessW(m_pObj);
				if (v == 0) { return false; }
				return true;
			}
		}
		/// <summary>
		/// An arbitrary string property automatically passed into object methods, such as the heartbeat callback and progress monitor callback.
		/// This string property is unused internally.
		/// </summary>
		public string UserData {
			get {
				IntPtr ptr = CkTaskU_userDataW(m_pObj);
				return ckFromUni(ptr);
			}
			set {
				CkTaskU_putUserDataW(m_pObj, value);
			}
		}
		/// <summary>
		/// If explicitly set (True or False), indicates whether verbose logging is desired or not. This
		/// property setting primarily controls whether progress info log, HTTP request headers, and towards-server
		/// bytes should be included in the LastErrorText property. A True value causes these log items to
		/// be included, False causes them to be excluded. This property is also controlled by the global
		/// VerboseLogging (see ChilkatGlobal.VerboseLogging). If this property is explicitly set, the local
		/// object setting takes precedence over the global default setting.
		/// </summary>
		public bool VerboseLogging {
			get {
				int v = CkTaskU_getVerboseLoggingW(m_pObj);
				if (v == 0) { return false; }
				return true;
			}
			set {
				CkTaskU_putVerboseLoggingW(m_pObj, value ? 1 : 0);
			}
		}
		/// <summary>
		/// Version of the Chilkat Async Library
		/// </summary>
		public string Version {
			get {
				IntPtr ptr = CkTaskU_versionW(m_pObj);
				return ckFromUni(ptr);
			}
		}
		/// <summary>
		/// Can be called from the heartbeat or progress monitor callbacks to cancel the running task.
		/// </summary>
		public bool Cancel() {
			int retval = CkTaskU_CancelW(m_pObj);
			// Any nonzero return from the native call is treated as success.
			if (retval != 0) { return true; }
				return false;
		}
		/// <summary>
		/// Clears the progress log.
		/// </summary>
		public void ClearProgressLog() {
			CkTaskU_ClearProgressLogW(m_pObj);
		}
		/// <summary>
		/// Returns the the bytes resulting from the async task. To determine if this method
		/// is intended to be used to retrieve the final task bytes, check to see if the ResultType
		/// property is equal to "Bytes".
		/// </summary>
		public byte[] CopyResultBytes() {
			// The native byte buffer is allocated here, filled by the task, copied into a managed
			// array, and then freed. The copy must happen before disposeCkByteData, or the data is
			// gone.
			IntPtr outBytes = newCkByteData();
			CkTaskU_CopyResultBytesW(m_pObj, outBytes);
			byte[] bytes = ckToBytes(outBytes);
			// Freed on every path through this method; the returned array does not depend on the
			// native buffer.
			disposeCkByteData(outBytes);
			return bytes;
		}
		/// <summary>
		/// Returns the the boolean value resulting from the async task. To determine if this method
		/// is intended to be used to retrieve the final task boolean value, check to see if the ResultType
		/// property is equal to "Bool".
		/// </summary>
		public bool GetResultBool() {
			int retval = CkTaskU_GetResultBoolW(m_pObj);
			if (retval != 0) { return true; }
				return false;
		}
		/// <summary>
		/// Returns the the bytes resulting from the async task. To determine if this method
		/// is intended to be used to retrieve the final task bytes, check to see if the ResultType
		/// property is equal to "Bytes".
		/// </summary>
		public byte[] GetResultBytes() {
			// Same allocate, fill, copy and free sequence as CopyResultBytes, run through
			// CkTaskU_GetResultBytesW instead.
			IntPtr outBytes = newCkByteData();
			CkTaskU_GetResultBytesW(m_pObj, outBytes);
			byte[] bytes = ckToBytes(outBytes);
			// The managed copy already exists at this point, so freeing the native buffer is safe
			// for the caller.
			disposeCkByteData(outBytes);
			return bytes;
		}
		/// <summary>
		/// Returns the the integer value resulting from the async task. To determine if this method
		/// is intended to be used to retrieve the final task integer value, check to see if the ResultType
		/// property is equal to "Int".
		/// </summary>
		public int GetResultInt() {
			return CkTaskU_GetResultIntW(m_pObj);
		}
		/// <summary>
		/// Returns the the string value resulting from the async task. To determine if this method
		/// is intended to be used to retrieve the final task string value, check to see if the ResultType
		/// property is equal to "String".
		/// </summary>
		public string GetResultString() {
			IntPtr ptr = CkTaskU_getResultStringW(m_pObj);
			return ckFromUni(ptr);
		}
		/// <summary>
		/// Returns the log info at the specified index. The index must be >= 0 and less than ProgressLogSize.
		/// </summary>
		public string ProgressInfoName(int index) {
			// Valid indexes run from 0 to ProgressLogSize minus one. No range check is made here;
			// the index goes to the native call as given.
			IntPtr ptr = CkTaskU_progressInfoNameW(m_pObj, index);
			return ckFromUni(ptr);
		}
		/// <summary>
		/// Returns the log info at the specified index. The index must be >= 0 and less than ProgressLogSize.
		/// </summary>
		public string ProgressInfoValue(int index) {
			// Same index range as ProgressInfoName; an entry's name and value share one index.
			IntPtr ptr = CkTaskU_progressInfoValueW(m_pObj, index);
			return ckFromUni(ptr);
		}
		/// <summary>
		/// Removes log entry at the specified index. The index must be >= 0 and less than ProgressLogSize.
		/// </summary>
		public void RemoveProgressInfo(int index) {
			// Removing an entry lowers ProgressLogSize by one. Indexes read before the removal may
			// no longer point at the same entries.
			CkTaskU_RemoveProgressInfoW(m_pObj, index);
		}
		/// <summary>
		/// Begins running the async task.
		/// </summary>
		public bool Run() {
			// Returns the native result mapped to bool. The task itself keeps running in the
			// background after this returns.
			int retval = CkTaskU_RunW(m_pObj);
			if (retval != 0) { return true; }
				return false;
		}
		/// <summary>
		/// Runs the task in the foreground. This is a blocking method, which means the app blocks until the task is finished.
		/// </summary>
		public bool RunSynchronously() {
			// Blocks the calling thread until the task finishes. Calling it on the UI thread
			// freezes the UI for the whole run.
			int retval = CkTaskU_RunSynchronouslyW(m_pObj);
			if (retval != 0) { return true; }
				return false;
		}
		/// <summary>
		/// Saves the last-error information to a file in either XML or HTML format. (The format depends on the ErrorLoggingFormat property setting.)
		/// </summary>
		public bool SaveLastError(string path) {
			int retval = CkTaskU_SaveLastErrorW(m_pObj, path);
			if (retval != 0) { return true; }
				return false;
		}
		/// <summary>
		/// Sleeps/waits from 0 to num milliseconds and returns.
		/// </summary>
		public void SleepMs(int numMs) {
			// Blocks the calling thread for the requested milliseconds.
			CkTaskU_SleepMsW(m_pObj, numMs);
		}
		/// <summary>
		/// Blocks/waits up to maxWaitMs milliseconds for the task to finish. Returns true if finished, or false if timeout or other failure.
		/// </summary>
		public bool Wait(int maxWaitMs) {
			// Blocks the calling thread for up to maxWaitMs milliseconds. A false result covers
			// both a timeout and any other failure.
			int retval = CkTaskU_WaitW(m_pObj, maxWaitMs);
			if (retval != 0) { return true; }
				return false;
		}

	}
}
#pragma warning restore 1591
