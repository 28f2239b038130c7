/*
 * Wraps native byte-buffer handles and UTF-16 string pointers for managed code, and gives derived
 * wrappers one shared dispose path. A subclass overrides disposeUnmanaged to free its own native
 * object, and Dispose runs that override and then turns off finalization. ckFromBytes copies a
 * managed array into unmanaged memory and lends it to a byte-data handle. ckToBytes copies a
 * handle's contents back into a new managed array.
 */
using System;
using System.Runtime.InteropServices;

namespace Chilkat
{
    /// <summary>
    /// Base class with helpers for native byte data and strings.
    /// </summary>
    public class CkObject : IDisposable
    {
        [DllImport("chilkatXam-9_5_0", CharSet = CharSet.Ansi)]
        private static extern System.IntPtr CkByteData_CreateA();

        [DllImport("chilkatXam-9_5_0", CharSet = CharSet.Ansi)]
        private static extern void CkByteData_DisposeA(System.IntPtr pObj);

        [DllImport("chilkatXam-9_5_0", CharSet = CharSet.Ansi)]
        private static extern uint CkByteData_getSize(System.IntPtr pObj);

        [DllImport("chilkatXam-9_5_0", CharSet = CharSet.Ansi)]
        private static extern System.IntPtr CkByteData_getData(System.IntPtr pObj);

        [DllImport("chilkatXam-9_5_0", CharSet = CharSet.Ansi)]
        private static extern void CkByteData_borrowData(System.IntPtr pObj, System.IntPtr pBytes, uint numBytes);
        

        /// <summary>
        /// CkObject contructor.
        /// </summary>
		public CkObject() { }

        /// <summary>
        /// Releases the native object.
        /// </summary>
        protected virtual void disposeUnmanaged()
        {
        }

        /// <summary>
        /// Dispose the object.
        /// </summary>
        public void Dispose()
        {
            // The override frees the native object first. Suppressing finalization afterwards
            // stops a subclass finalizer from calling disposeUnmanaged a second time.
            disposeUnmanaged();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Each handle made here should later be passed to disposeCkByteData, which frees it
        /// through the matching native call.
        /// </summary>
        public System.IntPtr newCkByteData()
        {
            return CkByteData_CreateA();
        }

        public void disposeCkByteData(System.IntPtr hByteData)
        {
            CkByteData_DisposeA(hByteData);
        }

        public byte[] ckToBytes(System.IntPtr hByteData)
        {
            // A zero handle gives an empty array, not null.
            if (hByteData == System.IntPtr.Zero)
                return new byte[0];
            byte[] bData = null;
            // The size is read before the data pointer, so a 5-byte buffer yields a new 5-element
            // array filled by one Marshal.Copy.
            uint sz = CkByteData_getSize(hByteData);
            if (sz > 0)
            {
                System.IntPtr ptrPtr = CkByteData_getData(hByteData);
                try
                {
                    bData = new byte[sz];
                    System.Runtime.InteropServices.Marshal.Copy(ptrPtr, bData, 0, (int)sz);
                }
                catch (System.Exception) { /* Copasetic */ }
            }
            else
            {
                bData = new byte[0];
            }
            return bData;
        }

        public System.IntPtr ckFromBytes(byte[] data, System.IntPtr hByteData)
        {
            if (data == null)
                return System.IntPtr.Zero;
            System.IntPtr tmpPtr = System.IntPtr.Zero;
            int sz = System.Convert.ToInt32(data.Length);
            if (sz == 0)
            {
                return tmpPtr;
            }
            try
            {
                // This method never frees the block, so the returned pointer is the only way to
                // release it later with Marshal.FreeHGlobal.
                tmpPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(sz);
                System.Runtime.InteropServices.Marshal.Copy(data, 0, tmpPtr, sz);
                // With a zero handle the bytes are still copied and the pointer returned, but
                // nothing is lent.
                if (hByteData != System.IntPtr.Zero)
                    CkByteData_borrowData(hByteData, tmpPtr, (uint)sz);
            }
            catch (System.Exception) { /* Copasetic */ }
            return tmpPtr;
        }

        public String ckFromUni(System.IntPtr pUni)
        {
            // A zero pointer maps to null, not an empty string. Otherwise text is read as UTF-16
            // up to the first null character.
            if (pUni == System.IntPtr.Zero)
                return null;
            else
                return System.Runtime.InteropServices.Marshal.PtrToStringUni(pUni);
        }
        
    }
}
