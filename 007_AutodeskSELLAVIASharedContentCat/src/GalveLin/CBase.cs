/*
 * Owns a native GalveLin handle, releases it through GalveLinWrapper on Dispose or finalization,
 * and passes each nonzero native result code, with the handle, to GalveLinWrapper.ThrowError.
 */
using System;
using GalveLin.Internal;

namespace GalveLin
{
	public class CBase : IDisposable
	{
		protected IntPtr Handle;
        
		public CBase(IntPtr NewHandle)
		{
			Handle = NewHandle;
		}

        // Protected implementation of Dispose pattern. 
        protected virtual void Dispose(bool disposing)
        {
            if (Handle != IntPtr.Zero)
            {
                GalveLinWrapper.ReleaseInstance(Handle);
            }
            // Zeroing the handle makes any later Dispose skip the release.
            Handle = IntPtr.Zero;
        }
        
        
         public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
         }

        ~CBase() { 
            Dispose(false);
        }

        protected void CheckError(int errorCode)
		{
			// Zero means success.
			if (errorCode != 0)
			{
				GalveLinWrapper.ThrowError(Handle, (int)errorCode);
			}
		}

        public IntPtr GetHandle()
        {
            return Handle;
        }
	}
}
