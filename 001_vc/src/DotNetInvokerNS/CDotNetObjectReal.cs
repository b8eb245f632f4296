/*
 * Wraps one .NET object so native callers can reach its properties, array elements and methods and
 * can register objects for event callbacks. SetDotNetClass must run first, because it builds the
 * property, array, method and event helpers that every later call goes through. Each call clears
 * the stored error text, passes the raw native pointers to a helper and turns any exception into
 * error text plus a status code. GetErrorText, GetAssemblyPath and GetClassName hand strings back
 * as native wide-character pointers built by one shared marshal_context. The AppDomain methods act
 * on CRealInstanceManager only while the AppDomain flag is nonzero.
 */
using DotNetNS;
using System;
using System.Collections.Generic;
using msclr.interop;
namespace DotNetInvokerNS
{
    public class CDotNetObjectReal : MarshalByRefObject
    {
        /// <summary>
        /// Every helper starts null, so until SetDotNetClass gets a non-null object, the wrapper
        /// calls return their "not set" codes instead of failing.
        /// </summary>
        public CDotNetObjectReal()
        {
            m_pDotNetClass = null;
            m_pPBEventHandler = null;
            m_property = null;
            m_arrayProperty = null;
            m_method = null;
            m_bIsUseAppDomain = 0;
            m_marshalContext = new marshal_context();
        }

        /// <summary>
        /// Releases the method, property and array helpers that exist; the fields still hold the
        /// released objects afterwards.
        /// </summary>
        public void CleanUp()
        {
            if (null != m_method)
            {
                m_method.Release();
            }
            if (null != m_property)
            {
                m_property.Release();
            }
            if (null != m_arrayProperty)
            {
                m_arrayProperty.Release();
            }
            // GC.KeepAlive keeps this instance reachable until this point in the call.
            GC.KeepAlive(this);
        }

        public int GetIsUseAppDomain()
        {
            return m_bIsUseAppDomain;
        }

        public void SetIsUseAppDomain(int bIsUseAppDomain)
        {
            m_bIsUseAppDomain = bIsUseAppDomain;
        }

        /// <summary>
        /// A null argument is ignored, and the earlier object and helpers stay in place.
        /// </summary>
        public void SetDotNetClass(Object objClass)
        {
            if (null != objClass)
            {
                this.m_pDotNetClass = objClass;
                m_property = new CProperty(objClass);
                m_method = new CMethod(objClass);
                m_arrayProperty = new CArrayProperty(objClass);
                m_pPBEventHandler = new CPBEventHandler();
            }
        }

        public Object GetDotNetClass()
        {
            return m_pDotNetClass;
        }

        /// <summary>
        /// The ID is read as a null-terminated UTF-16 string. The result is -1 if no event handler
        /// exists yet or if an exception is caught; otherwise it is whatever the handler returns.
        /// </summary>
        public unsafe int RegisterObject(ulong nRealObject, ulong nNativeObject, IntPtr lpRegisterID)
        {
            int nRet = -1;
            try
            {
                ClearErrorText();
                // new String(char*) copies characters up to the first null character, so the
                // native buffer must be terminated.
                String registerID = new String((char*)lpRegisterID);
                if (null != m_pPBEventHandler)
                {
                    nRet = m_pPBEventHandler.RegisterObject(nNativeObject, registerID);
                }
            }
            catch(Exception exception)
            {
                HandleErrorText(exception);
            }
            return nRet;
        }

        public unsafe int UnRegisterObject(IntPtr lpRegisterID)
        {
            int nRet = -1;
            try
            {
                ClearErrorText();
                String registerID = new String((char*)lpRegisterID);
                if (null != m_pPBEventHandler)
                {
                    nRet = m_pPBEventHandler.UnRegisterObject(registerID);
                }
            }
            catch (Exception exception)
            {
                HandleErrorText(exception);
            }
            return nRet;
        }

        // 设置属性值
        public unsafe int SetProperty(IntPtr lpPropertyName, IntPtr pValue)
        {
            int nRet = -5;
            try
            {
                ClearErrorText();
                if (null != m_property)
                {
                    // The IntPtr arguments are cast straight to the native name and IPBValue
                    // pointer types, so they must point to those native types.
                    nRet = m_property.SetProperty((char*)lpPropertyName, (DotNetNS.IPBValue*)pValue);
                }
            }
            catch (Exception exception)
            {
                HandleErrorText(exception);
                nRet = -13;
            }
            return nRet;
        }

        // 取得属性值
        public unsafe int GetProperty(IntPtr lpPropertyName, IntPtr ppReturnValue)
        {
            int nRet = -5;
            try
            {
                ClearErrorText();
                if (null != m_property)
                {
                    // The return value goes out through ppReturnValue, a pointer to a pointer that
                    // the helper fills in.
                    nRet = m_property.GetProperty((char*)lpPropertyName, (DotNetNS.IPBValue**)ppReturnValue);
                }
            }
            catch (Exception exception)
            {
                HandleErrorText(exception);
                nRet = -13;
            }
            return nRet;
        }

        // 调用成员方法
        public unsafe int InvokeMethod(IntPtr lpMethodName, IntPtr pArgList, IntPtr ppReturnValue)
        {
            int nRet = -5;
            try
            {
                ClearErrorText();
                if (null != m_method)
                {
                    // The method name, the native argument list and the return slot are passed
                    // straight through to the method helper.
                    nRet = m_method.Invoke((char*)lpMethodName, (DotNetNS.IPBArgumentList*)pArgList, (DotNetNS.IPBValue**)ppReturnValue);
                }
            }
            catch (Exception exception)
            {
                HandleErrorText(exception);
                nRet = -13;
            }
            return nRet;
        }

        // 设置一维数组的某一个数组元素的值
        public unsafe int SetOneDimensionalArrayProperty(IntPtr lpPropertyName, Int32 nIndex, IntPtr pValue)
        {
            int nRet = -5;
            try
            {
                ClearErrorText();
                if (null != m_arrayProperty)
                {
                    // nIndex is forwarded unchanged; any range check belongs to the array helper,
                    // and an out-of-range error that surfaces as an exception ends up as -13.
                    nRet = m_arrayProperty.SetOneDimensionalArrayProperty((char*)lpPropertyName, nIndex, (DotNetNS.IPBValue*)pValue);
                }
            }
            catch (Exception exception)
            {
                HandleErrorText(exception);
                nRet = -13;
            }
            return nRet;
        }

        // 取得一维数组的某一个数组元素的值
        public unsafe int GetOneDimensionalArrayProperty(IntPtr lpPropertyName, Int32 nIndex, IntPtr ppReturnValue)
        {
            int nRet = -5;
            try
            {
                ClearErrorText();
                if (null != m_arrayProperty)
                {
                    nRet = m_arrayProperty.GetOneDimensionalArrayProperty((char*)lpPropertyName, nIndex, (DotNetNS.IPBValue**)ppReturnValue);
                }
            }
            catch (Exception exception)
            {
                HandleErrorText(exception);
                nRet = -13;
            }
            return nRet;
        }

        // 设置二维数组的某一个数组元素的值
        public unsafe int SetTwoDimensionalArrayProperty(IntPtr lpPropertyName, Int32 nFirstIndex, Int32 nSecondIndex, IntPtr pValue)
        {
            int nRet = -5;
            try
            {
                ClearErrorText();
                if (null != m_arrayProperty)
                {
                    // Both indices are forwarded unchanged, first index before second.
                    nRet = m_arrayProperty.SetTwoDimensionalArrayProperty((char*)lpPropertyName, nFirstIndex, nSecondIndex, (DotNetNS.IPBValue*)pValue);
                }
            }
            catch (Exception exception)
            {
                HandleErrorText(exception);
                nRet = -13;
            }
            return nRet;
        }

        // 取得二维数组的某一个数组元素的值
        public unsafe int GetTwoDimensionalArrayProperty(IntPtr lpPropertyName, Int32 nFirstIndex, Int32 nSecondIndex, IntPtr ppReturnValue)
        {
            int nRet = -5;
            try
            {
                ClearErrorText();
                if (null != m_arrayProperty)
                {
                    nRet = m_arrayProperty.GetTwoDimensionalArrayProperty((char*)lpPropertyName, nFirstIndex, nSecondIndex, (DotNetNS.IPBValue**)ppReturnValue);
                }
            }
            catch (Exception exception)
            {
                HandleErrorText(exception);
                nRet = -13;
            }
            return nRet;
        }

        // 取得调用中出现的异常信息
        public unsafe void GetErrorText(IntPtr ppErrorText)
        {
            if (null != this.m_strErrorText && m_strErrorText.Length > 0)
            {
                *(char**)ppErrorText = m_marshalContext.marshal_as(m_strErrorText);
            }
            else
            {
                *(char**)ppErrorText = null;
            }
            GC.KeepAlive(this);
        }

        public void SetAssemblyPath(String strAssemblyPath)
        {
            this.m_strAssemblyPath = strAssemblyPath;
        }

        /// <summary>
        /// Follows the same pattern as GetErrorText: null for an empty or missing path, otherwise a
        /// buffer that belongs to the shared marshal context.
        /// </summary>
        public unsafe void GetAssemblyPath(IntPtr ppAssemblyPath)
        {
            if (null != this.m_strAssemblyPath && m_strAssemblyPath.Length > 0)
            {
                *(char**)ppAssemblyPath = m_marshalContext.marshal_as(m_strAssemblyPath);
            }
            else
            {
                *(char**)ppAssemblyPath = null;
            }
            GC.KeepAlive(this);
        }

        public void SetClassName(String strClassName)
        {
            this.m_strClassName = strClassName;
        }

        /// <summary>
        /// Same pattern again, this time for the class name.
        /// </summary>
        public unsafe void GetClassName(IntPtr ppClassName)
        {
            if (null != this.m_strClassName && m_strClassName.Length > 0)
            {
                *(char**)ppClassName = m_marshalContext.marshal_as(m_strClassName);
            }
            else
            {
                *(char**)ppClassName = null;
            }
            GC.KeepAlive(this);
        }

        // 通过关键字得到真实的对象
        public Object GetDomainRealObject(ulong nDomainKey)
        {
            if (GetIsUseAppDomain() != 0)
            {
                Object oRealObject = CRealInstanceManager.Get(nDomainKey);
                GC.KeepAlive(this);
                return oRealObject;
            }
            GC.KeepAlive(this);
            return null;
        }

        // 删除一个指定的键为的领域中的类
        public void RemoveDomainRealObject(ulong nDomainKey)
        {
            if (GetIsUseAppDomain() != 0)
            {
                CRealInstanceManager.Remove(nDomainKey);
            }
            GC.KeepAlive(this);
        }

        // 转让对象到App Domain
        public void TransferRealObjectToAppDomain(ulong nNewKey, Object objClass)
        {
            if (GetIsUseAppDomain() != 0)
            {
                CRealInstanceManager.Set(nNewKey, objClass);
                // 切换Key到RealObject。
                CRealInstanceManager.ChangeCurrentKey(nNewKey);
            }
            GC.KeepAlive(this);
        }

        #region InnerMethod
        // 清空错误文本信息
        private void ClearErrorText()
        {
            m_strErrorText = "";
        }

        // 将异常转换成错误文本信息
        private void HandleErrorText(Exception exceptionText)
        {
            // Only one level is unwrapped. An exception that wraps another, such as a
            // TargetInvocationException, reports the inner message; a deeper chain reports only
            // the second level.
            if (null != exceptionText.InnerException)
            {
                m_strErrorText = exceptionText.InnerException.Message;
            }
            else
            {
                m_strErrorText = exceptionText.Message;
            }
            GC.KeepAlive(this);
        }
        #endregion

        #region InnerProperty
        private Object m_pDotNetClass; // .NET类
        private CPBEventHandler m_pPBEventHandler; // 回调处理对象
        private CProperty m_property; // 调用属性值的工具类
        private CArrayProperty m_arrayProperty; // 调用数组的工具类
        private CMethod m_method; // 调用成员方法的工具类
        private marshal_context m_marshalContext; // 用于c++到c#的数据转化的帮助类
        private String m_strErrorText; // 异常错误文本信息
        private String m_strAssemblyPath; // .NET组件的名称
        private String m_strClassName; // 类的名称
        /// <summary>
        /// Holds an int flag: 0 means off and any other value means on.
        /// </summary>
        private int m_bIsUseAppDomain; // 是否使用Domain

        #endregion
    }
}
