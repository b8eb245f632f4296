/*
 * Loads a managed assembly from a native wide-string path and creates instances of its types for
 * native callers, reporting results as integer codes instead of exceptions. Load must succeed
 * before CreateInstance, which otherwise returns -2. Each call first clears the stored error text.
 * On an exception it records the inner exception's message if there is one, else the exception's
 * own, and GetErrorText hands that text back through a native pointer. Because the class derives
 * from MarshalByRefObject, an instance created in another application domain can be used through a
 * proxy.
 */
namespace DotNetInvokerNS
{
    using msclr.interop;
    using System;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;

    public class CDotNetAssemblyReal : MarshalByRefObject, IDisposable
    {
        /// <summary>
        /// Integer flag that callers read and write through GetIsUseAppDomain and
        /// SetIsUseAppDomain; no other member of this class reads it.
        /// </summary>
        private int m_bIsUseAppDomain;
        private marshal_context m_marshalContext;
        private Assembly m_assembly;
        private object m_clsClass;
        private string m_strErrorText;
        private string m_strCurrentAssemblyPath;

        public CDotNetAssemblyReal()
        {
            this.m_bIsUseAppDomain = 0;
            this.m_marshalContext = new marshal_context();
        }

        private void ReleaseResources()
        {
        }

        public int GetIsUseAppDomain()
        {
            return this.m_bIsUseAppDomain;
        }

        public void SetIsUseAppDomain(int bIsUseAppDomain)
        {
            this.m_bIsUseAppDomain = bIsUseAppDomain;
        }

        public unsafe int Load(IntPtr lpLibraryPath)
        {
            // Return codes: 1 means loaded, -2 means file not found, and -3 means a null assembly,
            // a bad image or any other failure.
            int num = 1;
            try
            {
                this.ClearErrorText();
                // The pointer is read as a null-terminated UTF-16 string.
                Assembly assembly = Assembly.LoadFrom(new string((char*)lpLibraryPath));
                this.m_assembly = assembly;
                if (assembly == null)
                {
                    num = -3;
                }
                else
                {
                    this.m_strCurrentAssemblyPath = this.m_assembly.Location;
                }
            }
            catch (FileNotFoundException exception)
            {
                num = -2;
                this.HandleErrorText(exception);
            }
            catch (BadImageFormatException exception2)
            {
                num = -3;
                this.HandleErrorText(exception2);
            }
            catch (Exception exception3)
            {
                num = -3;
                this.HandleErrorText(exception3);
            }
            return num;
        }

        public unsafe int CreateInstance(IntPtr lpClassName, CDotNetObjectReal objectReal, IntPtr pPBArgList)
        {
            // The result stays -1 when no instance results, and also when objectReal is null even
            // though an object was created.
            int num = -1;
            try
            {
                this.ClearErrorText();
                if (this.m_assembly == null)
                {
                    return -2;
                }
                string name = new string((char*)lpClassName);
                // With throwOnError and ignoreCase both true, an unknown name raises
                // TypeLoadException, which the catch below turns into -6.
                Type type = this.m_assembly.GetType(name, true, true);
                if (type == null)
                {
                    return -6;
                }
                this.m_clsClass = new CConstructorMethod(type).Invoke((DotNetNS.IPBArgumentList*)pPBArgList);
                if (this.m_clsClass == null)
                {
                    // When no public constructor matched, the argument list is converted again and
                    // passed to Assembly.CreateInstance, which matches the class name without
                    // regard to case.
                    object[] args = CCSArgumentList.FromPBArgumentList((DotNetNS.IPBArgumentList*)pPBArgList).ToArray();
                    this.m_clsClass = this.m_assembly.CreateInstance(name, true, BindingFlags.Default, null, args, null, null);
                }
                object obj2 = this.m_clsClass;
                if ((obj2 != null) && (objectReal != null))
                {
                    objectReal.SetDotNetClass(obj2);
                    objectReal.SetAssemblyPath(this.m_strCurrentAssemblyPath);
                    objectReal.SetClassName(name);
                    num = 1;
                }
            }
            catch (TypeLoadException exception)
            {
                num = -6;
                this.HandleErrorText(exception);
            }
            catch (FileNotFoundException exception2)
            {
                num = -2;
                this.HandleErrorText(exception2);
            }
            catch (Exception exception3)
            {
                num = -1;
                this.HandleErrorText(exception3);
            }
            return num;
        }

        /// <summary>
        /// Writes a 64-bit value into *ppErrorText: the marshal_as_int64 result for non-empty text, otherwise 0.
        /// </summary>
        public unsafe void GetErrorText(IntPtr ppErrorText)
        {
            if ((this.m_strErrorText != null) && (this.m_strErrorText.Length > 0))
            {
                *(((long*) ppErrorText)) = this.m_marshalContext.marshal_as_int64(this.m_strErrorText);
            }
            else
            {
                *(((long*) ppErrorText)) = 0L;
            }
        }

        private void ClearErrorText()
        {
            this.m_strErrorText = "";
        }

        /// <summary>
        /// The inner exception's message is preferred. For example, when a constructor invoked
        /// through reflection throws, the TargetInvocationException's inner exception carries the
        /// constructor's own error.
        /// </summary>
        private void HandleErrorText(Exception exceptionText)
        {
            if (exceptionText.InnerException != null)
            {
                this.m_strErrorText = exceptionText.InnerException.Message;
            }
            else
            {
                this.m_strErrorText = exceptionText.Message;
            }
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.ReleaseResources();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
