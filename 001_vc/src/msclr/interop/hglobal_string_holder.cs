/*
 * Holds a UTF-16, null-terminated unmanaged copy of a string, writes its address into the caller's
 * slot, and frees it on Dispose or finalization.
 */
namespace msclr.interop {

using System;
using System.Runtime.InteropServices;

	internal unsafe class hglobal_string_holder : context_node_base, IDisposable {
		private IntPtr _ip;

		public hglobal_string_holder(char** _to_object, string _from_object)
		{
			_ip = Marshal.StringToHGlobalUni(_from_object);
			*_to_object = (char*)_ip.ToPointer();
		}

		~hglobal_string_holder() {
			Dispose(false);
		}

		private void ReleaseString()
		{
			// StringToHGlobalUni returns IntPtr.Zero for a null string, so there is nothing to
			// free then.
			if (_ip != IntPtr.Zero)
				Marshal.FreeHGlobal(_ip);
		}

		protected virtual void Dispose(bool disposing) {
			ReleaseString();
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
