/*
 * Extends ModuleLoadException with a nested exception that sits beside the usual inner one. This
 * keeps a second failure, raised while a primary load failure is being handled, from being lost.
 * The nested exception is serialized under the key "NestedException": GetObjectData writes it
 * after the base data, and the protected constructor reads it back under the same key, so the two
 * must stay in step. ToString prints both exceptions between start and end markers.
 */
namespace CrtImplementationDetails
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;
    using System.Security;

    [Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";
        private System.Exception _ex;

        protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // This key must match the one written in GetObjectData, because GetValue throws when
            // the name is absent from the serialized data.
            string name = "NestedException";
            this.NestedException = (System.Exception) info.GetValue(name, typeof(System.Exception));
        }

        public ModuleLoadExceptionHandlerException(string message, System.Exception innerException, System.Exception nestedException) : base(message, innerException)
        {
            this.NestedException = nestedException;
        }

        public override string ToString()
        {
            string str;
            if (this.InnerException != null)
            {
                str = this.InnerException.ToString();
            }
            else
            {
                str = string.Empty;
            }
            string str2 = (this.NestedException != null) ? this.NestedException.ToString() : string.Empty;
            // A null message, inner exception or nested exception becomes an empty string, so
            // every marker block is still printed, just empty.
            return string.Format("\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n", new object[] { this.GetType(), (this.Message != null) ? this.Message : string.Empty, (str != null) ? str : string.Empty, (str2 != null) ? str2 : string.Empty });
        }

        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("NestedException", this.NestedException, typeof(System.Exception));
        }

        public System.Exception NestedException
        {
            get
            {
                return this._ex;
            }
            set
            {
                this._ex = value;
            }
        }
    }
}
