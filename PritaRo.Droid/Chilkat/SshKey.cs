using System;
using System.Runtime.InteropServices;

namespace Chilkat {
	/// <summary>
	/// Represents an SSH public or private key.  Maintains the key in an internal format,
	/// but provides the ability to convert to and from the different key formats
	/// (XML, OpenSSH private, OpenSSH public, Putty private, and RFC4716 public).
	/// Also provides the ability to generate SSH fingerprints from the keys.
	/// </summary>
	public class SshKey : CkObject, IDisposable
	{
		private bool m_needDisposal;
		/// <summary>
		/// Handle of the native key; it becomes IntPtr.Zero after disposal, and members called
		/// after that pass a zero handle to native code.
		/// </summary>
		private System.IntPtr m_pObj;

        /// <summary>
        /// All imports use CharSet.Unicode, so strings go to native code as UTF-16 and strings
        /// coming back are read with PtrToStringUni in ckFromUni.
        /// </summary>
        [DllImport("chilkatXam-9_5_0", CharSet=CharSet.Unicode)]
        private static extern System.IntPtr CkSshKeyU_CreateW();
        [DllImport("chilkatXam-9_5_0", CharSet=CharSet.Unicode)]
        private static extern void CkSshKeyU_DisposeW(System.IntPtr pObj);
        [DllImport("chilkatXam-9_5_0", CharSet=CharSet.Unicode)]
        private static extern System.IntPtr CkSshKeyU_commentW(System.IntPtr pObj);
        [DllImport("chilkatXam-9_5_0", CharSet=CharSet.Unicode)]
        private static extern void CkSshKeyU_putCommentW(System.IntPtr pObj, [MarshalAs(UnmanagedType.LPWStr)] String newVal);
        [DllImport("chilkatXam-9_5_0", CharSet=CharSet.Unicode)]
        private static extern System.IntPtr CkSshKeyU_debugLogFilePathW(System.IntPtr pObj);
        [DllImport("chilkatXam-9_5_0", CharSet=CharSet.Unicode)]
        private static extern void CkSshKeyU_putDebugLogFilePathW(System.IntPtr pObj, [MarshalAs(UnmanagedType.LPWStr)] String newVal);
        [DllImport("chilkatXam-9_5_0", CharSet=CharSet.Unicode)]
        private static extern int CkSshKeyU_getIsDsaKeyW(System.IntPtr pObj);
        [DllImport("chilkatXam-9_5_0", CharSet=CharSet.Unicode)]
        private static extern int CkSshKeyU_getIsPrivateKeyW(System.IntPtr pObj);
        [DllImport("chilkatXam-9_5_0", CharSet=CharSet.Unicode)]
        private static extern int CkSshKeyU_getIsRsaKeyW(System.IntPtr pObj);
        [DllImport("chilkatXam-9_5_0", CharSet=CharSet.Unicode)]
        private static extern System.IntPtr CkSshKeyU_lastErrorHtmlW(System.IntPtr pObj);
        [DllImport("chilkatXam-9_5_0", CharSet=CharSet.Unicode)]
        private static extern System.IntPtr CkSshKeyU_lastErrorTextW(System.IntPtr pObj);
        [DllImport("chilkatXam-9_5_0", CharSet=CharSet.Unicode)]
        private static extern System.IntPtr CkSshKeyU_lastErrorXmlW(System.IntPtr pObj);
        [DllImport("chilkatXam-9_5_0", CharSet=CharSet.Unicode)]
        private static extern int CkSshKeyU_getLastMethodSuccessW(System.IntPtr pObj);
        [DllImport("chilkatXam-9_5_0", CharSet=CharSet.Unicode)]
        private static extern void CkSshKeyU_putLastMethodSuccessW(System.IntPtr pObj, int newVal);
        [DllImport("chilkatXam-9_5_0", CharSet=CharSet.Unicode)]
        private static extern System.IntPtr CkSshKeyU_passwordW(System.IntPtr pObj);
        [DllImport("chilkatXam-9_5_0", CharSet=CharSet.Unicode)]
        private static extern void CkSshKeyU_putPasswordW(System.IntPtr pObj, [MarshalAs(UnmanagedType.LPWStr)] String newVal);
        [DllImport("chilkatXam-9_5_0", CharSet=CharSet.Unicode)]
        private static extern int CkSshKeyU_getVerboseLoggingW(System.IntPtr pObj);
        [DllImport("chilkatXam-9_5_0", CharSet=CharSet.Unicode)]
        private static extern void CkSshKeyU_putVerboseLoggingW(System.IntPtr pObj, int newVal);
        [DllImport("chilkatXam-9_5_0", CharSet=CharSet.Unicode)]
        private static extern System.IntPtr CkSshKeyU_versionW(System.IntPtr pObj);
        [DllImport("chilkatXam-9_5_0", CharSet=CharSet.Unicode)]
        private static extern int CkSshKeyU_FromOpenSshPrivateKeyW(System.IntPtr pObj, [MarshalAs(UnmanagedType.LPWStr)] String keyStr);
        [DllImport("chilkatXam-9_5_0", CharSet=CharSet.Unicode)]
        private static extern int CkSshKeyU_FromOpenSshPublicKeyW(System.IntPtr pObj, [MarshalAs(UnmanagedType.LPWStr)] String keyStr);
        [DllImport("chilkatXam-9_5_0", CharSet=CharSet.Unicode)]
        private static extern int CkSshKeyU_FromPuttyPrivateKeyW(System.IntPtr pObj, [MarshalAs(UnmanagedType.LPWStr)] String keyStr);
        [DllImport("chilkatXam-9_5_0", CharSet=CharSet.Unicode)]
        private static extern int CkSshKeyU_FromRfc4716PublicKeyW(System.IntPtr pObj, [MarshalAs(UnmanagedType.LPWStr)] String keyStr);
        [DllImport("chilkatXam-9_5_0", CharSet=CharSet.Unicode)]
        private static extern int CkSshKeyU_FromXmlW(System.IntPtr pObj, [MarshalAs(UnmanagedType.LPWStr)] String xmlKey);
        [DllImport("chilkatXam-9_5_0", CharSet=CharSet.Unicode)]
        private static extern System.IntPtr CkSshKeyU_genFingerprintW(System.IntPtr pObj);
        [DllImport("chilkatXam-9_5_0", CharSet=CharSet.Unicode)]
        private static extern int CkSshKeyU_GenerateDsaKeyW(System.IntPtr pObj, int numBits);
        [DllImport("chilkatXam-9_5_0", CharSet=CharSet.Unicode)]
        private static extern int CkSshKeyU_GenerateRsaKeyW(System.IntPtr pObj, int numBits, int exponent);
        [DllImport("chilkatXam-9_5_0", CharSet=CharSet.Unicode)]
        private static extern System.IntPtr CkSshKeyU_loadTextW(System.IntPtr pObj, [MarshalAs(UnmanagedType.LPWStr)] String filename);
        [DllImport("chilkatXam-9_5_0", CharSet=CharSet.Unicode)]
        private static extern int CkSshKeyU_SaveLastErrorW(System.IntPtr pObj, [MarshalAs(UnmanagedType.LPWStr)] String path);
        [DllImport("chilkatXam-9_5_0", CharSet=CharSet.Unicode)]
        private static extern int CkSshKeyU_SaveTextW(System.IntPtr pObj, [MarshalAs(UnmanagedType.LPWStr)] String strToSave, [MarshalAs(UnmanagedType.LPWStr)] String filename);
        [DllImport("chilkatXam-9_5_0", CharSet=CharSet.Unicode)]
        private static extern System.IntPtr CkSshKeyU_toOpenSshPrivateKeyW(System.IntPtr pObj, int bEncrypt);
        [DllImport("chilkatXam-9_5_0", CharSet=CharSet.Unicode)]
        private static extern System.IntPtr CkSshKeyU_toOpenSshPublicKeyW(System.IntPtr pObj);
        [DllImport("chilkatXam-9_5_0", CharSet=CharSet.Unicode)]
        private static extern System.IntPtr CkSshKeyU_toPuttyPrivateKeyW(System.IntPtr pObj, int bEncrypt);
        [DllImport("chilkatXam-9_5_0", CharSet=CharSet.Unicode)]
        private static extern System.IntPtr CkSshKeyU_toRfc4716PublicKeyW(System.IntPtr pObj);
        [DllImport("chilkatXam-9_5_0", CharSet=CharSet.Unicode)]
        private static extern System.IntPtr CkSshKeyU_toXmlW(System.IntPtr pObj);

		/// <summary>
		/// Control the properties and call the methods of the SshKey object.
		/// </summary>
		public SshKey()
		{
			// The new native object is owned by this wrapper and is released on Dispose or by the
			// finalizer.
			m_pObj = CkSshKeyU_CreateW();
			m_needDisposal = true;
		}

		/// <summary>
		/// Internal...
		/// </summary>
		public SshKey(System.IntPtr p)
		{
			m_pObj = p;
			m_needDisposal = true;
		}

		protected override void disposeUnmanaged()
		{
			// The flag is cleared before the native call, so a second Dispose or a later finalizer
			// run does nothing.
			if (m_needDisposal) {
				m_needDisposal = false;
				// The handle is zeroed before release, so the field never holds a pointer that has
				// already been freed.
				System.IntPtr pTmp = m_pObj;
				m_pObj = System.IntPtr.Zero;
				CkSshKeyU_DisposeW(pTmp);
			}
		}

		/// <summary>
		/// Runs only when Dispose was not called, since Dispose suppresses finalization.
		/// </summary>
		~SshKey()
		{
			disposeUnmanaged();
		}

		/// <summary>
		/// Internal...
		/// </summary>
		public System.IntPtr getImpl()
		{
			// The returned handle is still owned by this object and is invalid after Dispose.
			return m_pObj;
		}

		public String Comment {
			get { return ckFromUni(CkSshKeyU_commentW(m_pObj)); }
			set { CkSshKeyU_putCommentW(m_pObj,value); }
		}

		/// <summary>
		/// Causes detailed information about the key to be logged to this file. For
		/// debugging only.
		/// </summary>
		public String DebugLogFilePath {
			get { return ckFromUni(CkSshKeyU_debugLogFilePathW(m_pObj)); }
			set { CkSshKeyU_putDebugLogFilePathW(m_pObj,value); }
		}

		public bool IsDsaKey {
			get {
				// The native side returns an int, and any nonzero value counts as true.
				if (CkSshKeyU_getIsDsaKeyW(m_pObj) == 0) { return false; } else { return true; }
			}
		}

		public bool IsPrivateKey {
			get {
				if (CkSshKeyU_getIsPrivateKeyW(m_pObj) == 0) { return false; } else { return true; }
			}
		}

		public bool IsRsaKey {
			get {
				if (CkSshKeyU_getIsRsaKeyW(m_pObj) == 0) { return false; } else { return true; }
			}
		}

		public String LastErrorHtml {
			get { return ckFromUni(CkSshKeyU_lastErrorHtmlW(m_pObj)); }
		}

		public String LastErrorText {
			get { return ckFromUni(CkSshKeyU_lastErrorTextW(m_pObj)); }
		}

		public String LastErrorXml {
			get { return ckFromUni(CkSshKeyU_lastErrorXmlW(m_pObj)); }
		}

		/// <summary>
		/// Native calls update this flag, so it must be read right after the call it is meant to
		/// describe.
		/// </summary>
		public bool LastMethodSuccess {
			get {
				if (CkSshKeyU_getLastMethodSuccessW(m_pObj) == 0) { return false; } else { return true; }
			}
			// Writable so callers can reset it before a call and then check the result afterwards.
			set { CkSshKeyU_putLastMethodSuccessW(m_pObj,value ? 1 : 0); }
		}

		/// <summary>
		/// The password used when saving/loading private keys in encrypted form.
		/// </summary>
		public String Password {
			// The password is read from and written to the native object as plain text.
			get { return ckFromUni(CkSshKeyU_passwordW(m_pObj)); }
			set { CkSshKeyU_putPasswordW(m_pObj,value); }
		}

		public bool VerboseLogging {
			get {
				if (CkSshKeyU_getVerboseLoggingW(m_pObj) == 0) { return false; } else { return true; }
			}
			set { CkSshKeyU_putVerboseLoggingW(m_pObj,value ? 1 : 0); }
		}

		public String Version {
			get { return ckFromUni(CkSshKeyU_versionW(m_pObj)); }
		}

		/// <summary>
		/// Loads an OpenSSH private key from a string.
		/// </summary>
		public bool FromOpenSshPrivateKey(String keyStr)
		{
			// Each From* method replaces the key held in the native object; a false result leaves
			// the reason in LastErrorText.
			int retval = CkSshKeyU_FromOpenSshPrivateKeyW(m_pObj,keyStr);
			if (retval != 0) { return true; }
			return false;
		}

		/// <summary>
		/// Loads an OpenSSH public key from a string.
		/// </summary>
		public bool FromOpenSshPublicKey(String keyStr)
		{
			int retval = CkSshKeyU_FromOpenSshPublicKeyW(m_pObj,keyStr);
			if (retval != 0) { return true; }
			return false;
		}

		/// <summary>
		/// Loads a private key in PuTTY PPK format.
		/// </summary>
		/// <param name="keyStr">Contents of a PuTTY private key (.ppk file)</param>
		/// <returns>true for success, false for failure</returns>
		public bool FromPuttyPrivateKey(String keyStr)
		{
			int retval = CkSshKeyU_FromPuttyPrivateKeyW(m_pObj,keyStr);
			if (retval != 0) { return true; }
			return false;
		}

		/// <summary>
		/// Loads a public key in RFC 4716 format.
		/// </summary>
		/// <param name="keyStr">A string containing the public key in the contents of a .pub file.</param>
		/// <returns>true for success, false for failure</returns>
		public bool FromRfc4716PublicKey(String keyStr)
		{
			int retval = CkSshKeyU_FromRfc4716PublicKeyW(m_pObj,keyStr);
			if (retval != 0) { return true; }
			return false;
		}

		/// <summary>
		/// Loads a public or private key from XML format -- also inverse function to
		/// ToXml.
		/// </summary>
		/// <param name="xmlKey">An XML string.</param>
		/// <returns>true for success, false for failure</returns>
		public bool FromXml(String xmlKey)
		{
			int retval = CkSshKeyU_FromXmlW(m_pObj,xmlKey);
			if (retval != 0) { return true; }
			return false;
		}

		/// <summary>
		/// Generates a fingerprint from the loaded key.
		/// </summary>
		/// <returns>Returns the fingerprint</returns>
		public String GenFingerprint()
		{
			// A fingerprint needs a loaded key; with none, the result can be null, since ckFromUni
			// maps a zero pointer to null.
			System.IntPtr pStr = CkSshKeyU_genFingerprintW(m_pObj);
			return ckFromUni(pStr);
		}

		/// <summary>
		/// Creates a new DSA key in the internal format.
		/// </summary>
		/// <param name="numBits">Key size in bits</param>
		/// <returns>true for success, false for failure</returns>
		public bool GenerateDsaKey(int numBits)
		{
			int retval = CkSshKeyU_GenerateDsaKeyW(m_pObj,numBits);
			if (retval != 0) { return true; }
			return false;
		}

		/// <summary>
		/// Creates a new RSA key in the internal format.
		/// </summary>
		/// <param name="numBits">Key size in bits</param>
		/// <param name="exponent">Public exponent</param>
		/// <returns>true for success, false for failure</returns>
		public bool GenerateRsaKey(int numBits, int exponent)
		{
			// Both arguments go to the native call unchecked, so size and exponent are validated
			// only there.
			int retval = CkSshKeyU_GenerateRsaKeyW(m_pObj,numBits,exponent);
			if (retval != 0) { return true; }
			return false;
		}

		/// <summary>
		/// Loads the text contents of a file.
		/// </summary>
		/// <param name="filename">Name of the file to be loaded.</param>
		/// <returns>The file contents.</returns>
		public String LoadText(String filename)
		{
			// A zero pointer from native code, such as from a failed read, gives null rather than
			// an empty string.
			System.IntPtr pStr = CkSshKeyU_loadTextW(m_pObj,filename);
			return ckFromUni(pStr);
		}

		/// <summary>
		/// Saves the last-error information to a file.
		/// </summary>
		/// <param name="path">The path of the XML file to be saved.</param>
		/// <returns>true for success, false for failure</returns>
		public bool SaveLastError(String path)
		{
			int retval = CkSshKeyU_SaveLastErrorW(m_pObj,path);
			if (retval != 0) { return true; }
			return false;
		}

		/// <summary>
		/// Saves a string to a file.
		/// </summary>
		/// <param name="strToSave">A string containing the key to be saved.</param>
		/// <param name="filename">The full path of the file to be created or overwritten.</param>
		/// <returns>true for success, false for failure</returns>
		public bool SaveText(String strToSave, String filename)
		{
			// strToSave comes before filename, and since both are strings, swapping them still
			// compiles.
			int retval = CkSshKeyU_SaveTextW(m_pObj,strToSave,filename);
			if (retval != 0) { return true; }
			return false;
		}

		/// <summary>
		/// Returns the internally held key in its OpenSSH private key representation.
		/// </summary>
		/// <param name="bEncrypt">Set to true to encrypt the OpenSSH private key output, or false to leave the
		/// private key unencrypted.</param>
		/// <returns>A string containing the OpenSSH representation of the private key.</returns>
		public String ToOpenSshPrivateKey(bool bEncrypt)
		{
			// With bEncrypt true, the output is encrypted with the Password property, which must
			// be set before this call.
			System.IntPtr pStr = CkSshKeyU_toOpenSshPrivateKeyW(m_pObj,(bEncrypt == true) ? 1 : 0);
			return ckFromUni(pStr);
		}

		/// <summary>
		/// Returns the internally held key in its OpenSSH public key representation.
		/// </summary>
		/// <returns>A string containing the OpenSSH representation of the public key.</returns>
		public String ToOpenSshPublicKey()
		{
			System.IntPtr pStr = CkSshKeyU_toOpenSshPublicKeyW(m_pObj);
			return ckFromUni(pStr);
		}
		
		/// <summary>
		/// Returns the internally held key in its PuTTY PPK representation.
		/// </summary>
		/// <returns>A string containing the key in PuTTY PPK representation.</returns>
		public String ToPuttyPrivateKey(bool bEncrypt)
		{
			// Encryption also uses Password here; with bEncrypt false, the private key is written
			// out unencrypted.
			System.IntPtr pStr = CkSshKeyU_toPuttyPrivateKeyW(m_pObj,(bEncrypt == true) ? 1 : 0);
			return ckFromUni(pStr);
		}
		
		/// <summary>
		/// Returns the internally held key in its RFC4716 public key representation.
		/// </summary>
		/// <returns>A string containing the key in RFC4716 public key representation.</returns>
		public String ToRfc4716PublicKey()
		{
			System.IntPtr pStr = CkSshKeyU_toRfc4716PublicKeyW(m_pObj);
			return ckFromUni(pStr);
		}

		/// <summary>
		/// Returns the internally held key in its XML representation.
		/// </summary>
		/// <returns>A string containing the key in its XML form.</returns>
		public String ToXml()
		{
			// For a private key, the XML can include the private key material.
			System.IntPtr pStr = CkSshKeyU_toXmlW(m_pObj);
			return ckFromUni(pStr);
		}

	}
}
