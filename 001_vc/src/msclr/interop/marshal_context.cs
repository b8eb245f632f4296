namespace msclr.interop {

using System;
using System.Collections.Generic;

internal class context_node_base {
   public context_node_base() {}

   // indicates whether context free interop is available:
   //    true:  Context-free interop is NOT available
   //    false: Context-free interop is available
   public static bool _Needs_Context = true;
}

/// <summary>
/// Collects temporary marshalling holders and disposes them together when the context is disposed.
/// </summary>
internal class marshal_context : IDisposable {
   // stores objects that needs to be cleaned up on destruction
   internal readonly LinkedList<Object> _clean_up_list = new LinkedList<Object>();

   public marshal_context() {}

   private void RealDestructor() {
      // Items are disposed in the order they were added; entries that are not IDisposable are
      // skipped.
      foreach (Object _item in _clean_up_list) {
         IDisposable _disposable = _item as IDisposable;
         if (_disposable != null)
            _disposable.Dispose();
      }
   }

   protected virtual void Dispose(bool disposing) {
      // Only an explicit Dispose cleans up; holders left to finalization free themselves.
      if (disposing)
         RealDestructor();
   }

   public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
   }

   /// <summary>
   /// marshal_as&lt;const wchar_t*&gt;(String^): a UTF-16 copy that lives as long as this context.
   /// </summary>
   public unsafe char* marshal_as(string _from_object) {
      char* _ret = null;
      _clean_up_list.AddLast(new hglobal_string_holder(&_ret, _from_object));
      return _ret;
   }

   /// <summary>
   /// The same copy as marshal_as, as the 64-bit pointer value its callers store.
   /// </summary>
   public unsafe long marshal_as_int64(string _from_object) {
      return (long)marshal_as(_from_object);
   }

   public class marshaler_node {
      public marshaler_node() {}
   }
}

}
