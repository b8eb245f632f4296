// Stands in for PowerBuilder's C++ header of the .NET invoker: the IDotNetInvoker interface that PowerBuilder's
// runtime calls (its vtable, one slot per Module1 thunk of the same name), the CDotNetInvoker object that the invoker
// exports, and the constants both sides share. The numbers are the stand-in's own; nothing in the code fixes
// them apart from the error codes that the invoker returns as literals (1, -5, -11, -13, -18).
using DotNetNS;

namespace DotNetInvokerNS
{
    /// <summary>
    /// The vtable's slots hold function pointers (typed at the call: Mono 6.8 cannot load a struct whose fields
    /// are function pointer types).
    /// </summary>
    public unsafe struct IDotNetInvokerVtbl
    {
        public void* CreateAssembly;
        public void* DestroyAssembly;
        public void* LoadAssembly;
        public void* CreateInstance;
        public void* GetAssemblyErrorText;
        public void* CreateObject;
        public void* DestroyObject;
        public void* InvokeMethod;
        public void* RegisterObject;
        public void* UnRegisterObject;
        public void* SetProperty;
        public void* GetProperty;
        public void* SetOneDimensionalArrayProperty;
        public void* GetOneDimensionalArrayProperty;
        public void* SetTwoDimensionalArrayProperty;
        public void* GetTwoDimensionalArrayProperty;
        public void* GetObjectErrorText;
        public void* GetAssemblyPath;
        public void* GetClassName;
        public void* UnloadAppDomain;
        public void* CleanUp;
    }

    /// <summary>
    /// The interface PowerBuilder's runtime calls; each method calls its vtable slot, as a C++ virtual call does.
    /// </summary>
    public unsafe struct IDotNetInvoker
    {
        public IDotNetInvokerVtbl* lpVtbl;

        public ulong CreateAssembly()
        {
            // delegate*<...> without unmanaged uses the managed calling convention, so each slot
            // must hold the address of a managed static method. This differs from a C++ vtable,
            // whose slots hold native functions called with the platform's native convention.
            fixed (IDotNetInvoker* s = &this) return ((delegate*<CDotNetInvoker*, ulong>)lpVtbl->CreateAssembly)((CDotNetInvoker*)s);
        }

        public void DestroyAssembly(ulong nHandle)
        {
            fixed (IDotNetInvoker* s = &this) ((delegate*<CDotNetInvoker*, ulong, void>)lpVtbl->DestroyAssembly)((CDotNetInvoker*)s, nHandle);
        }

        public int LoadAssembly(ulong nHandle, char* lpLibraryPath, int bIsAppdomain)
        {
            fixed (IDotNetInvoker* s = &this) return ((delegate*<CDotNetInvoker*, ulong, char*, int, int>)lpVtbl->LoadAssembly)((CDotNetInvoker*)s, nHandle, lpLibraryPath, bIsAppdomain);
        }

        public int CreateInstance(ulong nHandle, char* lpClassName, ulong nDotNetObjectHandle, IPBArgumentList* pArgList)
        {
            fixed (IDotNetInvoker* s = &this) return ((delegate*<CDotNetInvoker*, ulong, char*, ulong, IPBArgumentList*, int>)lpVtbl->CreateInstance)((CDotNetInvoker*)s, nHandle, lpClassName, nDotNetObjectHandle, pArgList);
        }

        public void GetAssemblyErrorText(ulong nHandle, char** pErrorText)
        {
            fixed (IDotNetInvoker* s = &this) ((delegate*<CDotNetInvoker*, ulong, char**, void>)lpVtbl->GetAssemblyErrorText)((CDotNetInvoker*)s, nHandle, pErrorText);
        }

        public ulong CreateObject()
        {
            fixed (IDotNetInvoker* s = &this) return ((delegate*<CDotNetInvoker*, ulong>)lpVtbl->CreateObject)((CDotNetInvoker*)s);
        }

        public void DestroyObject(ulong nHandle)
        {
            fixed (IDotNetInvoker* s = &this) ((delegate*<CDotNetInvoker*, ulong, void>)lpVtbl->DestroyObject)((CDotNetInvoker*)s, nHandle);
        }

        public int InvokeMethod(ulong nHandle, char* lpMethodName, IPBArgumentList* pArgList, IPBValue** ppReturnValue)
        {
            fixed (IDotNetInvoker* s = &this) return ((delegate*<CDotNetInvoker*, ulong, char*, IPBArgumentList*, IPBValue**, int>)lpVtbl->InvokeMethod)((CDotNetInvoker*)s, nHandle, lpMethodName, pArgList, ppReturnValue);
        }

        public int RegisterObject(ulong nHandle, ulong nNativeObject, char* lpRegisterID)
        {
            fixed (IDotNetInvoker* s = &this) return ((delegate*<CDotNetInvoker*, ulong, ulong, char*, int>)lpVtbl->RegisterObject)((CDotNetInvoker*)s, nHandle, nNativeObject, lpRegisterID);
        }

        public int UnRegisterObject(ulong nHandle, char* lpRegisterID)
        {
            fixed (IDotNetInvoker* s = &this) return ((delegate*<CDotNetInvoker*, ulong, char*, int>)lpVtbl->UnRegisterObject)((CDotNetInvoker*)s, nHandle, lpRegisterID);
        }

        public int SetProperty(ulong nHandle, char* lpPropertyName, IPBValue* pValue)
        {
            fixed (IDotNetInvoker* s = &this) return ((delegate*<CDotNetInvoker*, ulong, char*, IPBValue*, int>)lpVtbl->SetProperty)((CDotNetInvoker*)s, nHandle, lpPropertyName, pValue);
        }

        public int GetProperty(ulong nHandle, char* lpPropertyName, IPBValue** ppReturnValue)
        {
            fixed (IDotNetInvoker* s = &this) return ((delegate*<CDotNetInvoker*, ulong, char*, IPBValue**, int>)lpVtbl->GetProperty)((CDotNetInvoker*)s, nHandle, lpPropertyName, ppReturnValue);
        }

        public int SetOneDimensionalArrayProperty(ulong nHandle, char* lpPropertyName, int nIndex, IPBValue* pValue)
        {
            fixed (IDotNetInvoker* s = &this) return ((delegate*<CDotNetInvoker*, ulong, char*, int, IPBValue*, int>)lpVtbl->SetOneDimensionalArrayProperty)((CDotNetInvoker*)s, nHandle, lpPropertyName, nIndex, pValue);
        }

        public int GetOneDimensionalArrayProperty(ulong nHandle, char* lpPropertyName, int nIndex, IPBValue** ppReturnValue)
        {
            fixed (IDotNetInvoker* s = &this) return ((delegate*<CDotNetInvoker*, ulong, char*, int, IPBValue**, int>)lpVtbl->GetOneDimensionalArrayProperty)((CDotNetInvoker*)s, nHandle, lpPropertyName, nIndex, ppReturnValue);
        }

        public int SetTwoDimensionalArrayProperty(ulong nHandle, char* lpPropertyName, int nFirstIndex, int nSecondIndex, IPBValue* pValue)
        {
            fixed (IDotNetInvoker* s = &this) return ((delegate*<CDotNetInvoker*, ulong, char*, int, int, IPBValue*, int>)lpVtbl->SetTwoDimensionalArrayProperty)((CDotNetInvoker*)s, nHandle, lpPropertyName, nFirstIndex, nSecondIndex, pValue);
        }

        public int GetTwoDimensionalArrayProperty(ulong nHandle, char* lpPropertyName, int nFirstIndex, int nSecondIndex, IPBValue** ppReturnValue)
        {
            fixed (IDotNetInvoker* s = &this) return ((delegate*<CDotNetInvoker*, ulong, char*, int, int, IPBValue**, int>)lpVtbl->GetTwoDimensionalArrayProperty)((CDotNetInvoker*)s, nHandle, lpPropertyName, nFirstIndex, nSecondIndex, ppReturnValue);
        }

        public void GetObjectErrorText(ulong nHandle, char** pErrorText)
        {
            fixed (IDotNetInvoker* s = &this) ((delegate*<CDotNetInvoker*, ulong, char**, void>)lpVtbl->GetObjectErrorText)((CDotNetInvoker*)s, nHandle, pErrorText);
        }

        public void GetAssemblyPath(ulong nHandle, char** pAssemblyPath)
        {
            fixed (IDotNetInvoker* s = &this) ((delegate*<CDotNetInvoker*, ulong, char**, void>)lpVtbl->GetAssemblyPath)((CDotNetInvoker*)s, nHandle, pAssemblyPath);
        }

        public void GetClassName(ulong nHandle, char** pClassName)
        {
            fixed (IDotNetInvoker* s = &this) ((delegate*<CDotNetInvoker*, ulong, char**, void>)lpVtbl->GetClassName)((CDotNetInvoker*)s, nHandle, pClassName);
        }

        public void UnloadAppDomain()
        {
            fixed (IDotNetInvoker* s = &this) ((delegate*<CDotNetInvoker*, void>)lpVtbl->UnloadAppDomain)((CDotNetInvoker*)s);
        }

        public void CleanUp(ulong nHandle)
        {
            fixed (IDotNetInvoker* s = &this) ((delegate*<CDotNetInvoker*, ulong, void>)lpVtbl->CleanUp)((CDotNetInvoker*)s, nHandle);
        }
    }

    public struct CDotNetInvoker
    {
        public IDotNetInvoker Base;
    }

    public static class DataType
    {
        public const int PBTYPE_NULL = 0;
        public const int PBTYPE_INT = 1;
        public const int PBTYPE_UINT = 2;
        public const int PBTYPE_DWORD = 3;
        public const int PBTYPE_UDWORD = 4;
        public const int PBTYPE_LONGLONG = 5;
        public const int PBTYPE_LONGPTR = 6;
        public const int PBTYPE_BYTE = 7;
        public const int PBTYPE_BOOL = 8;
        public const int PBTYPE_CHAR = 9;
        public const int PBTYPE_STRING = 10;
        public const int PBTYPE_REAL = 11;
        public const int PBTYPE_DOUBLE = 12;
        public const int PBTYPE_DECIMAL = 13;
        public const int PBTYPE_DATE = 14;
        public const int PBTYPE_TIME = 15;
        public const int PBTYPE_DATETIME = 16;
        public const int PBTYPE_BLOB = 17;
        // A .NET object, passed as a handle of the invoker's instance table (the number the decompiled CCSValue.GetPBType gave).
        public const int PBTYPE_OBJECT = 0x416D;

        public const int ARRAY_DIMENSIONAL_0 = 0;
        public const int ARRAY_DIMENSIONAL_1 = 1;
        public const int ARRAY_DIMENSIONAL_2 = 2;
    }

    public static class Constants
    {
        public const int TRUE = 1;
        public const int FALSE = 0;
    }

    public enum EnumDotNetErrorCode
    {
        DNR_FUNCTIONSUCCESSED = 1,
        DNR_INVALIDINSTANCEHANDLE = -5,
        DNR_INVALIDFUNCTIONNAME = -11,
        DNR_SETMETHODARGFAILED = -13,
        DNR_GETFUNCITONRETURNVALUEFAILED = -14,
        DNR_NOTPUBLICINSTANCEFUNCTIONNAME = -18,
    }
}
