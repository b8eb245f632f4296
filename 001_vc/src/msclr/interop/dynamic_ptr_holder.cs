/*
 * Owns one native pointer and passes it to NativeMethods.delDynamic on Dispose or finalization;
 * Dispose suppresses the finalizer afterwards.
 */
namespace msclr.interop {

using System;

	internal unsafe class dynamic_ptr_holder : context_node_base, IDisposable {
		private sbyte* _ptr;

		private void ReleasePointer() {
			NativeMethods.delDynamic((void*)_ptr);
		}

		~dynamic_ptr_holder() {
			Dispose(false);
		}

		protected virtual void Dispose(bool disposing) {
			ReleasePointer();
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
