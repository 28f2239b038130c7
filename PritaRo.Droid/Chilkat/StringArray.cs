/*
 * Wraps one native string-array object from the chilkatXam-9_5_0 library in a managed class. The
 * default constructor creates the native object, each property and method passes the stored handle
 * to its matching P/Invoke entry point, and disposeUnmanaged releases it. The handle in m_pObj is
 * the only state and every call shares it, so any call made after disposal passes a zero handle.
 * Native flags come back as ints and become bools by testing against zero, while bool arguments go
 * down as 1 or 0. String results arrive as raw pointers and go through the inherited ckFromUni
 * helper, and another StringArray or Task is passed by the raw handle its getImpl returns.
 */
using System;
using System.Runtime.InteropServices;

namespace Chilkat
{

#pragma warning disable 1591

	/// <summary>
	/// Managed owner of one native string-array handle; it derives from CkObject, which declares
	/// the disposeUnmanaged hook overridden below and supplies the ckFromUni helper used by every
	/// text-returning member.
	/// </summary>
	public class StringArray : Chilkat.CkObject
	{
		/// <summary>
		/// True while this wrapper still owns a live native object; cleared the first time
		/// disposeUnmanaged runs, so later calls skip the native release.
		/// </summary>
		private bool m_needDisposal;
		/// <summary>
		/// Native handle passed as the first argument to every entry point below; set to zero once
		/// the object is disposed.
		/// </summary>
		private System.IntPtr m_pObj;

		/// <summary>
		/// Every import binds to the same native library; CharSet.Unicode marshals each string
		/// argument as a UTF-16 wide string.
		/// </summary>
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern System.IntPtr CkStringArrayU_CreateW();

		/// <summary>
		/// Frees the native object; it is called only from disposeUnmanaged, behind the
		/// m_needDisposal guard.
		/// </summary>
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern void CkStringArrayU_DisposeW(System.IntPtr pObj);

		/// <summary>
		/// Property getters and setters; flags travel as int, and the wrappers treat zero as false
		/// and any other value as true.
		/// </summary>
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkStringArrayU_getCountW(System.IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkStringArrayU_getCrlfW(System.IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern void CkStringArrayU_putCrlfW(System.IntPtr pObj, int newVal);
		/// <summary>
		/// Text-returning entry points are declared to return IntPtr rather than string, so the
		/// marshaller neither converts nor frees the native buffer; the conversion is left to
		/// ckFromUni.
		/// </summary>
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern System.IntPtr CkStringArrayU_debugLogFilePathW(System.IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern void CkStringArrayU_putDebugLogFilePathW(System.IntPtr pObj, string newVal);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern System.IntPtr CkStringArrayU_lastErrorHtmlW(System.IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern System.IntPtr CkStringArrayU_lastErrorTextW(System.IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern System.IntPtr CkStringArrayU_lastErrorXmlW(System.IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkStringArrayU_getLastMethodSuccessW(System.IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern void CkStringArrayU_putLastMethodSuccessW(System.IntPtr pObj, int newVal);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkStringArrayU_getLengthW(System.IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkStringArrayU_getTrimW(System.IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern void CkStringArrayU_putTrimW(System.IntPtr pObj, int newVal);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkStringArrayU_getUniqueW(System.IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern void CkStringArrayU_putUniqueW(System.IntPtr pObj, int newVal);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkStringArrayU_getVerboseLoggingW(System.IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern void CkStringArrayU_putVerboseLoggingW(System.IntPtr pObj, int newVal);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern System.IntPtr CkStringArrayU_versionW(System.IntPtr pObj);

		/// <summary>
		/// Method entry points; those returning int either report success as nonzero or, for Find,
		/// FindFirstMatch and GetStringLen, hand back a number computed natively.
		/// </summary>
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkStringArrayU_AppendW(System.IntPtr pObj, string str);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkStringArrayU_AppendSerializedW(System.IntPtr pObj, string encodedStr);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern void CkStringArrayU_ClearW(System.IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkStringArrayU_ContainsW(System.IntPtr pObj, string str);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkStringArrayU_FindW(System.IntPtr pObj, string findStr, int startIndex);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkStringArrayU_FindFirstMatchW(System.IntPtr pObj, string matchPattern, int startIndex);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern System.IntPtr CkStringArrayU_getStringW(System.IntPtr pObj, int index);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkStringArrayU_GetStringLenW(System.IntPtr pObj, int index);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern void CkStringArrayU_InsertAtW(System.IntPtr pObj, int index, string str);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern System.IntPtr CkStringArrayU_lastStringW(System.IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkStringArrayU_LoadFromFileW(System.IntPtr pObj, string path);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkStringArrayU_LoadFromFile2W(System.IntPtr pObj, string path, string charset);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern void CkStringArrayU_LoadFromTextW(System.IntPtr pObj, string str);
		/// <summary>
		/// Takes the task's raw native handle, not a managed object.
		/// </summary>
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkStringArrayU_LoadTaskResultW(System.IntPtr pObj, System.IntPtr task);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern System.IntPtr CkStringArrayU_popW(System.IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern void CkStringArrayU_PrependW(System.IntPtr pObj, string str);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern void CkStringArrayU_RemoveW(System.IntPtr pObj, string str);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkStringArrayU_RemoveAtW(System.IntPtr pObj, int index);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern void CkStringArrayU_ReplaceAtW(System.IntPtr pObj, int index, string str);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkStringArrayU_SaveLastErrorW(System.IntPtr pObj, string path);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkStringArrayU_SaveNthToFileW(System.IntPtr pObj, int index, string saveToPath);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkStringArrayU_SaveToFileW(System.IntPtr pObj, string path);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern int CkStringArrayU_SaveToFile2W(System.IntPtr pObj, string saveToPath, string charset);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern System.IntPtr CkStringArrayU_saveToTextW(System.IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern System.IntPtr CkStringArrayU_serializeW(System.IntPtr pObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern void CkStringArrayU_SortW(System.IntPtr pObj, int ascending);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern void CkStringArrayU_SplitAndAppendW(System.IntPtr pObj, string str, string boundary);
		/// <summary>
		/// Subtract and Union receive the other array's raw native handle, obtained through its
		/// getImpl.
		/// </summary>
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern void CkStringArrayU_SubtractW(System.IntPtr pObj, System.IntPtr stringArrayObj);
		[DllImport("chilkatXam-9_5_0", CharSet = CharSet.Unicode)]
		private static extern void CkStringArrayU_UnionW(System.IntPtr pObj, System.IntPtr stringArrayObj);
		/// <summary>
		/// Creates a fresh native array and takes ownership of it, so disposal or finalization will
		/// free it.
		/// </summary>
		public StringArray()
		{
			m_pObj = CkStringArrayU_CreateW();
			m_needDisposal = true;
		}

		/// <summary>
		/// Adopts an existing native handle and, because m_needDisposal is set, will release it
		/// when disposed or finalized; nothing else may free that pointer, or the native dispose
		/// would run twice on it.
		/// </summary>
		public StringArray(System.IntPtr p)
		{
			m_pObj = p;
			m_needDisposal = true;
		}

		/// <summary>
		/// Releases the native object at most once per wrapper in single-threaded use.
		/// </summary>
		protected override void disposeUnmanaged()
		{
			// The flag is cleared and the field zeroed before the native call, so a second call,
			// for example from the finalizer after an earlier disposal, returns without touching
			// the old handle again.
			if (m_needDisposal) {
				m_needDisposal = false;
				System.IntPtr ptrToDispose = m_pObj;
				m_pObj = System.IntPtr.Zero;
				CkStringArrayU_DisposeW(ptrToDispose);
			}
		}

		/// <summary>
		/// Covers wrappers that were never disposed; the same guard makes finalizing an already
		/// disposed wrapper a no-op.
		/// </summary>
		~StringArray()
		{
			disposeUnmanaged();
		}

		/// <summary>
		/// Exposes the raw handle so other wrappers can pass this array to native calls, as
		/// Subtract and Union do; the handle stays owned by this wrapper, copies taken earlier
		/// become invalid once it is disposed, and afterwards this returns zero.
		/// </summary>
		public System.IntPtr getImpl()
		{
			return m_pObj;
		}

		/// <summary>
		/// Read live from the native side on each access; no value is cached in managed code, here
		/// or in the other properties.
		/// </summary>
		public int Count
		{
			get { return CkStringArrayU_getCountW(m_pObj); }
		}

		/// <summary>
		/// Example: a native return of 2 reads as true, since only 0 maps to false; assigning true
		/// always sends 1 and false sends 0.
		/// </summary>
		public bool Crlf
		{
			get {
				if (CkStringArrayU_getCrlfW(m_pObj) == 0) {
					return false;
				}
				else {
					return true;
				}
			}
			set { CkStringArrayU_putCrlfW(m_pObj, value ? 1 : 0); }
		}

		/// <summary>
		/// The setter passes the managed string straight through as a wide string; the getter
		/// converts the returned pointer with ckFromUni.
		/// </summary>
		public string DebugLogFilePath
		{
			get { return ckFromUni(CkStringArrayU_debugLogFilePathW(m_pObj)); }
			set { CkStringArrayU_putDebugLogFilePathW(m_pObj, value); }
		}

		public string LastErrorHtml
		{
			get { return ckFromUni(CkStringArrayU_lastErrorHtmlW(m_pObj)); }
		}

		public string LastErrorText
		{
			get { return ckFromUni(CkStringArrayU_lastErrorTextW(m_pObj)); }
		}

		public string LastErrorXml
		{
			get { return ckFromUni(CkStringArrayU_lastErrorXmlW(m_pObj)); }
		}

		/// <summary>
		/// Unlike the error-text properties this status flag is writable, pushing 1 or 0 into the
		/// native object.
		/// </summary>
		public bool LastMethodSuccess
		{
			get {
				if (CkStringArrayU_getLastMethodSuccessW(m_pObj) == 0) {
					return false;
				}
				else {
					return true;
				}
			}
			set { CkStringArrayU_putLastMethodSuccessW(m_pObj, value ? 1 : 0); }
		}

		/// <summary>
		/// Backed by its own native getter, separate from the one behind Count.
		/// </summary>
		public int Length
		{
			get { return CkStringArrayU_getLengthW(m_pObj); }
		}

		public bool Trim
		{
			get {
				if (CkStringArrayU_getTrimW(m_pObj) == 0) {
					return false;
				}
				else {
					return true;
				}
			}
			set { CkStringArrayU_putTrimW(m_pObj, value ? 1 : 0); }
		}

		public bool Unique
		{
			get {
				if (CkStringArrayU_getUniqueW(m_pObj) == 0) {
					return false;
				}
				else {
					return true;
				}
			}
			set { CkStringArrayU_putUniqueW(m_pObj, value ? 1 : 0); }
		}

		public bool VerboseLogging
		{
			get {
				if (CkStringArrayU_getVerboseLoggingW(m_pObj) == 0) {
					return false;
				}
				else {
					return true;
				}
			}
			set { CkStringArrayU_putVerboseLoggingW(m_pObj, value ? 1 : 0); }
		}

		public string Version
		{
			get { return ckFromUni(CkStringArrayU_versionW(m_pObj)); }
		}

		/// <summary>
		/// Collapses the native int to a bool, 0 to false and anything else to true; every
		/// bool-returning method below follows the same pattern.
		/// </summary>
		public bool Append(string str)
		{
			int retval = CkStringArrayU_AppendW(m_pObj, str);
			if (retval == 0) { return false; } else { return true; }
		}

		/// <summary>
		/// The encoded string is passed to the native side unchanged; no decoding happens in
		/// managed code.
		/// </summary>
		public bool AppendSerialized(string encodedStr)
		{
			int retval = CkStringArrayU_AppendSerializedW(m_pObj, encodedStr);
			if (retval == 0) { return false; } else { return true; }
		}

		public void Clear()
		{
			CkStringArrayU_ClearW(m_pObj);
		}

		public bool Contains(string str)
		{
			int retval = CkStringArrayU_ContainsW(m_pObj, str);
			if (retval == 0) { return false; } else { return true; }
		}

		/// <summary>
		/// The native index is returned unchanged, so whatever value the native side uses for no
		/// match reaches the caller as is.
		/// </summary>
		public int Find(string findStr, int startIndex)
		{
			return CkStringArrayU_FindW(m_pObj, findStr, startIndex);
		}

		public int FindFirstMatch(string matchPattern, int startIndex)
		{
			return CkStringArrayU_FindFirstMatchW(m_pObj, matchPattern, startIndex);
		}

		/// <summary>
		/// The index goes straight to native code with no managed range check; the result pointer
		/// is converted by ckFromUni.
		/// </summary>
		public string GetString(int index)
		{
			System.IntPtr ptr = CkStringArrayU_getStringW(m_pObj, index);
			return ckFromUni(ptr);
		}

		public int GetStringLen(int index)
		{
			return CkStringArrayU_GetStringLenW(m_pObj, index);
		}

		/// <summary>
		/// Returns nothing, so unlike RemoveAt this wrapper surfaces no status for the call.
		/// </summary>
		public void InsertAt(int index, string str)
		{
			CkStringArrayU_InsertAtW(m_pObj, index, str);
		}

		public string LastString()
		{
			System.IntPtr ptr = CkStringArrayU_lastStringW(m_pObj);
			return ckFromUni(ptr);
		}

		/// <summary>
		/// LoadFromFile2 differs only in also passing a charset name to the native side.
		/// </summary>
		public bool LoadFromFile(string path)
		{
			int retval = CkStringArrayU_LoadFromFileW(m_pObj, path);
			if (retval == 0) { return false; } else { return true; }
		}

		public bool LoadFromFile2(string path, string charset)
		{
			int retval = CkStringArrayU_LoadFromFile2W(m_pObj, path, charset);
			if (retval == 0) { return false; } else { return true; }
		}

		/// <summary>
		/// Unlike the file loaders, this returns no status to the caller.
		/// </summary>
		public void LoadFromText(string str)
		{
			CkStringArrayU_LoadFromTextW(m_pObj, str);
		}

		public bool LoadTaskResult(Chilkat.Task task)
		{
			// A null task is sent as a zero handle instead of being dereferenced, so the managed
			// side never calls getImpl on null here.
			int retval = CkStringArrayU_LoadTaskResultW(m_pObj, (task == null) ? System.IntPtr.Zero : task.getImpl());
			if (retval == 0) { return false; } else { return true; }
		}

		/// <summary>
		/// Converts the pointer the native pop call returns, the same way as the getters.
		/// </summary>
		public string Pop()
		{
			System.IntPtr ptr = CkStringArrayU_popW(m_pObj);
			return ckFromUni(ptr);
		}

		public void Prepend(string str)
		{
			CkStringArrayU_PrependW(m_pObj, str);
		}

		public void Remove(string str)
		{
			CkStringArrayU_RemoveW(m_pObj, str);
		}

		/// <summary>
		/// RemoveAt reports success as a bool, while Remove by value returns nothing.
		/// </summary>
		public bool RemoveAt(int index)
		{
			int retval = CkStringArrayU_RemoveAtW(m_pObj, index);
			if (retval == 0) { return false; } else { return true; }
		}

		public void ReplaceAt(int index, string str)
		{
			CkStringArrayU_ReplaceAtW(m_pObj, index, str);
		}

		public bool SaveLastError(string path)
		{
			int retval = CkStringArrayU_SaveLastErrorW(m_pObj, path);
			if (retval == 0) { return false; } else { return true; }
		}

		/// <summary>
		/// Index and path both go to native code unchecked; the bool mirrors the native int result.
		/// </summary>
		public bool SaveNthToFile(int index, string saveToPath)
		{
			int retval = CkStringArrayU_SaveNthToFileW(m_pObj, index, saveToPath);
			if (retval == 0) { return false; } else { return true; }
		}

		public bool SaveToFile(string path)
		{
			int retval = CkStringArrayU_SaveToFileW(m_pObj, path);
			if (retval == 0) { return false; } else { return true; }
		}

		public bool SaveToFile2(string saveToPath, string charset)
		{
			int retval = CkStringArrayU_SaveToFile2W(m_pObj, saveToPath, charset);
			if (retval == 0) { return false; } else { return true; }
		}

		/// <summary>
		/// SaveToText and Serialize both return text built natively and converted through
		/// ckFromUni.
		/// </summary>
		public string SaveToText()
		{
			System.IntPtr ptr = CkStringArrayU_saveToTextW(m_pObj);
			return ckFromUni(ptr);
		}

		public string Serialize()
		{
			System.IntPtr ptr = CkStringArrayU_serializeW(m_pObj);
			return ckFromUni(ptr);
		}

		public void Sort(bool ascending)
		{
			// The direction goes down as 1 for ascending and 0 otherwise.
			CkStringArrayU_SortW(m_pObj, ascending ? 1 : 0);
		}

		/// <summary>
		/// Both the text and the boundary are passed as wide strings; the splitting itself is done
		/// natively.
		/// </summary>
		public void SplitAndAppend(string str, string boundary)
		{
			CkStringArrayU_SplitAndAppendW(m_pObj, str, boundary);
		}

		public void Subtract(Chilkat.StringArray stringArrayObj)
		{
			// A null argument becomes a zero handle; otherwise the other array's handle is read
			// through getImpl, and an already disposed argument also yields zero, the same as
			// null.
			CkStringArrayU_SubtractW(m_pObj, (stringArrayObj == null) ? System.IntPtr.Zero : stringArrayObj.getImpl());
		}

		public void Union(Chilkat.StringArray stringArrayObj)
		{
			// Same null and disposal handling as Subtract, forwarding to the native union entry
			// point instead.
			CkStringArrayU_UnionW(m_pObj, (stringArrayObj == null) ? System.IntPtr.Zero : stringArrayObj.getImpl());
		}
	}
}
