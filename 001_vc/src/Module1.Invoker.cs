/*
 * Gives the host a set of static entry points that work on assembly and object wrappers through
 * ulong handles issued by CRealInstanceManager. Each call looks its handle up with Get and casts
 * the result; most return -1, or write nothing, when the lookup gives null, and otherwise forward
 * to the wrapper and pass its result back. LoadAssembly and CreateInstance may replace a wrapper
 * with one of another app-domain mode under the same handle, so the host's handle stays valid.
 * When running in the default app domain, NewObjectHandle, LoadAssembly and CreateInstance also
 * hand the wrapper to a mode-1 proxy through TransferRealObjectToAppDomain. Array results are
 * sorted first by rank, then by exact runtime type, into per-type converters that fill a host
 * IPBValue.
 */
using System;

// Members of Module1.cs (the compiler's <Module> class) that the invoker's jobs run through, moved here
// verbatim; Module1.cs itself stays out of the build (see README).
internal partial class Module1
{
    /// <summary>
    /// No invoker is built here; the result is whatever pointer GetDotNetInvoker returns at call
    /// time.
    /// </summary>
    internal static unsafe DotNetInvokerNS.IDotNetInvoker* CreateDotNetInvoker()
    {
        return GetDotNetInvoker();
    }

    /// <summary>
    /// Routes an array by rank. Only rank 1 and rank 2 are converted; any other rank leaves
    /// pPBValue untouched. The cast throws InvalidCastException if objValue is not an Array, and a
    /// null objValue throws NullReferenceException.
    /// </summary>
    internal static unsafe void ArrayToPBValueByRank(object objValue, DotNetNS.IPBValue* pPBValue)
    {
        Array array = (Array)objValue;
        if (1 == array.Rank)
        {
            OneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (2 == array.Rank)
        {
            TwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
    }

    internal static unsafe void OneDimensionalArrayToPBValue(object objValue, DotNetNS.IPBValue* pPBValue)
    {
        // Matching uses == on the exact runtime type, so the order of the branches does not change
        // the outcome. An object[] holding ints, or an array of any unlisted element type, matches
        // no branch, and pPBValue is left as it was.
        Type type = objValue.GetType();
        if (type == typeof(DateTime?[]))
        {
            NullableDateTimeOneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(byte?[]))
        {
            NullableByteOneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(byte[]))
        {
            ByteOneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(byte[][]))
        {
            // byte[][] is a jagged array whose Rank is 1, so it arrives here rather than in the
            // two-dimensional router; each element is a whole byte array, not a single byte.
            ByteArrayOneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(char?[]))
        {
            NullableCharOneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(short?[]))
        {
            NullableInt16OneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(ushort?[]))
        {
            NullableUInt16OneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(int?[]))
        {
            NullableInt32OneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(uint?[]))
        {
            NullableUInt32OneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(long?[]))
        {
            NullableInt64OneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(ulong?[]))
        {
            NullableUInt64OneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(float?[]))
        {
            NullableSingleOneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(double?[]))
        {
            NullableDoubleOneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(decimal?[]))
        {
            NullableDecimalOneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(string[]))
        {
            StringOneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(bool?[]))
        {
            NullableBooleanOneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(DateTime[]))
        {
            DateTimeOneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(char[]))
        {
            CharOneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(short[]))
        {
            Int16OneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(ushort[]))
        {
            UInt16OneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(int[]))
        {
            Int32OneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(uint[]))
        {
            UInt32OneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(long[]))
        {
            Int64OneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(ulong[]))
        {
            UInt64OneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(float[]))
        {
            SingleOneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(double[]))
        {
            DoubleOneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(decimal[]))
        {
            DecimalOneDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(bool[]))
        {
            BooleanOneDimensionalArrayToPBValue(objValue, pPBValue);
        }
    }

    /// <summary>
    /// This is the two-dimensional counterpart of OneDimensionalArrayToPBValue. byte[,][] is a 2-D grid of blobs, not a 3-D
    /// array. Unlisted element types fall through with no conversion.
    /// </summary>
    internal static unsafe void TwoDimensionalArrayToPBValue(object objValue, DotNetNS.IPBValue* pPBValue)
    {
        // Like the rank-1 router, this matches exact types only, so a byte?[,] and a byte[,] go to
        // different converters and nothing is converted for an element type outside the list.
        Type type = objValue.GetType();
        if (type == typeof(DateTime?[,]))
        {
            NullableDateTimeTwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(byte?[,]))
        {
            NullableByteTwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(byte[,][]))
        {
            ByteArrayTwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(char?[,]))
        {
            NullableCharTwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(short?[,]))
        {
            NullableInt16TwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(ushort?[,]))
        {
            NullableUInt16TwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(int?[,]))
        {
            NullableInt32TwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(uint?[,]))
        {
            NullableUInt32TwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(long?[,]))
        {
            NullableInt64TwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(ulong?[,]))
        {
            NullableUInt64TwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(float?[,]))
        {
            NullableSingleTwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(double?[,]))
        {
            NullableDoubleTwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(decimal?[,]))
        {
            NullableDecimalTwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(string[,]))
        {
            StringTwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(bool?[,]))
        {
            NullableBooleanTwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(DateTime[,]))
        {
            DateTimeTwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(byte[,]))
        {
            ByteTwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(char[,]))
        {
            CharTwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(short[,]))
        {
            Int16TwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(ushort[,]))
        {
            UInt16TwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(int[,]))
        {
            Int32TwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(uint[,]))
        {
            UInt32TwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(long[,]))
        {
            Int64TwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(ulong[,]))
        {
            UInt64TwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(float[,]))
        {
            SingleTwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(double[,]))
        {
            DoubleTwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(decimal[,]))
        {
            DecimalTwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
        else if (type == typeof(bool[,]))
        {
            BooleanTwoDimensionalArrayToPBValue(objValue, pPBValue);
        }
    }

    /// <summary>
    /// Wraps an arbitrary .NET value as a new object handle. The value, the type's FullName and the
    /// assembly's Location are stored on the wrapper before it is registered.
    /// </summary>
    internal static ulong NewObjectHandle(object objValue, Type type)
    {
        // A handle of 0 stands for "no object": it is returned when either the value or its type
        // is null, and no wrapper is registered.
        if (null != objValue && null != type)
        {
            DotNetInvokerNS.CDotNetObjectReal cDotNetObjectReal = new DotNetInvokerNS.CDotNetObjectReal();
            cDotNetObjectReal.SetDotNetClass(objValue);
            cDotNetObjectReal.SetClassName(type.FullName);
            cDotNetObjectReal.SetAssemblyPath(type.Assembly.Location);
            // The manager keeps the local wrapper under num. The proxy made below is not stored in
            // the manager and only carries the transfer under the same handle.
            ulong num = DotNetInvokerNS.CRealInstanceManager.Add(cDotNetObjectReal);
            DotNetInvokerNS.CDotNetObjectReal cDotNetObjectReal2;
            // The transfer happens only when the current domain is the default one. In any other
            // domain the handle refers only to the local registration.
            if (AppDomain.CurrentDomain.IsDefaultAppDomain())
            {
                cDotNetObjectReal2 = DotNetInvokerNS.CAppDomainContext.GetInstance().CreateInstanceAndUnwrap<DotNetInvokerNS.CDotNetObjectReal>(1);
                cDotNetObjectReal2.SetIsUseAppDomain(1);
                cDotNetObjectReal2.TransferRealObjectToAppDomain(num, cDotNetObjectReal);
            }
            return num;
        }
        return 0uL;
    }

    internal static unsafe DotNetInvokerNS.IDotNetInvoker* GetDotNetInvoker()
    {
        // Reinterprets the stored dotNetInvoker value as an IDotNetInvoker pointer; callers get
        // the same pointer as long as that field is not changed.
        return (DotNetInvokerNS.IDotNetInvoker*)dotNetInvoker;
    }

    /// <summary>
    /// Always registers a new, empty assembly wrapper. The returned handle is what LoadAssembly and CreateInstance
    /// expect as nHandle.
    /// </summary>
    internal static unsafe ulong CreateAssembly(DotNetInvokerNS.CDotNetInvoker* s)
    {
        DotNetInvokerNS.CDotNetAssemblyReal cDotNetAssemblyReal = new DotNetInvokerNS.CDotNetAssemblyReal();
        // The new wrapper starts with whatever app-domain mode a fresh CDotNetAssemblyReal
        // reports. LoadAssembly compares that mode with the requested one and may swap the
        // wrapper.
        return DotNetInvokerNS.CRealInstanceManager.Add(cDotNetAssemblyReal);
    }

    /// <summary>
    /// Only the manager registration is removed. Unlike DestroyObject, no RemoveDomainRealObject
    /// call is made for the handle.
    /// </summary>
    internal static unsafe void DestroyAssembly(DotNetInvokerNS.CDotNetInvoker* s, ulong nHandle)
    {
        DotNetInvokerNS.CRealInstanceManager.Remove(nHandle);
    }

    /// <summary>
    /// Returns -1 when nHandle is unknown; otherwise returns the result of the wrapper's Load on
    /// the library path.
    /// </summary>
    internal static unsafe int LoadAssembly(DotNetInvokerNS.CDotNetInvoker* s, ulong nHandle, char* lpLibraryPath, int bIsAppdomain)
    {
        int num = -1;
        DotNetInvokerNS.CDotNetAssemblyReal cDotNetAssemblyReal = (DotNetInvokerNS.CDotNetAssemblyReal)DotNetInvokerNS.CRealInstanceManager.Get(nHandle);
        if (null != cDotNetAssemblyReal)
        {
            // If the wrapper's mode differs from bIsAppdomain, a new wrapper of the requested mode
            // is created through CAppDomainContext and stored with Set under the same nHandle.
            // Example: a fresh handle reporting mode 0 loaded with bIsAppdomain 1 gives 0 != 1, so
            // the wrapper is swapped before Load. Nothing from the old wrapper is copied over
            // here.
            if (cDotNetAssemblyReal.GetIsUseAppDomain() != bIsAppdomain)
            {
                cDotNetAssemblyReal = DotNetInvokerNS.CAppDomainContext.GetInstance().CreateInstanceAndUnwrap<DotNetInvokerNS.CDotNetAssemblyReal>(bIsAppdomain);
                cDotNetAssemblyReal.SetIsUseAppDomain(bIsAppdomain);
                DotNetInvokerNS.CRealInstanceManager.Set(nHandle, cDotNetAssemblyReal);
            }
            // Load runs on the wrapper that is now registered, so the swapped wrapper, not the
            // original one, receives the path.
            num = cDotNetAssemblyReal.Load((IntPtr)lpLibraryPath);
            // The transfer runs whatever Load returned, so a failed load still hands the wrapper
            // to the mode-1 proxy under nHandle.
            if (AppDomain.CurrentDomain.IsDefaultAppDomain())
            {
                DotNetInvokerNS.CDotNetObjectReal cDotNetObjectReal = DotNetInvokerNS.CAppDomainContext.GetInstance().CreateInstanceAndUnwrap<DotNetInvokerNS.CDotNetObjectReal>(1);
                cDotNetObjectReal.SetIsUseAppDomain(1);
                cDotNetObjectReal.TransferRealObjectToAppDomain(nHandle, cDotNetAssemblyReal);
            }
        }
        return num;
    }

    /// <summary>
    /// Both handles must resolve, or -1 is returned and nothing is created. The object handle
    /// normally comes from CreateObject, and the assembly handle from CreateAssembly followed by
    /// LoadAssembly.
    /// </summary>
    internal static unsafe int CreateInstance(DotNetInvokerNS.CDotNetInvoker* s, ulong nHandle, char* lpClassName, ulong nDotNetObjectHandle, DotNetNS.IPBArgumentList* pArgList)
    {
        int num = -1;
        DotNetInvokerNS.CDotNetAssemblyReal cDotNetAssemblyReal = (DotNetInvokerNS.CDotNetAssemblyReal)DotNetInvokerNS.CRealInstanceManager.Get(nHandle);
        DotNetInvokerNS.CDotNetObjectReal cDotNetObjectReal = (DotNetInvokerNS.CDotNetObjectReal)DotNetInvokerNS.CRealInstanceManager.Get(nDotNetObjectHandle);
        if (null != cDotNetAssemblyReal && null != cDotNetObjectReal)
        {
            // The object wrapper is brought to the assembly's mode, not the other way round.
            // Example: assembly mode 1 and object mode 0 give a new mode-1 object wrapper, set
            // under nDotNetObjectHandle before CreateInstance fills it.
            if (cDotNetAssemblyReal.GetIsUseAppDomain() != cDotNetObjectReal.GetIsUseAppDomain())
            {
                cDotNetObjectReal = DotNetInvokerNS.CAppDomainContext.GetInstance().CreateInstanceAndUnwrap<DotNetInvokerNS.CDotNetObjectReal>(cDotNetAssemblyReal.GetIsUseAppDomain());
                cDotNetObjectReal.SetIsUseAppDomain(cDotNetAssemblyReal.GetIsUseAppDomain());
                DotNetInvokerNS.CRealInstanceManager.Set(nDotNetObjectHandle, cDotNetObjectReal);
            }
            // The class name and the host argument list are passed as raw pointers; reading them
            // is left to the assembly wrapper.
            num = cDotNetAssemblyReal.CreateInstance((IntPtr)lpClassName, cDotNetObjectReal, (IntPtr)pArgList);
            // As in LoadAssembly, the object wrapper is transferred under its own handle whenever
            // the current domain is the default one, whatever the creation result.
            if (AppDomain.CurrentDomain.IsDefaultAppDomain())
            {
                DotNetInvokerNS.CDotNetObjectReal cDotNetObjectReal2 = DotNetInvokerNS.CAppDomainContext.GetInstance().CreateInstanceAndUnwrap<DotNetInvokerNS.CDotNetObjectReal>(1);
                cDotNetObjectReal2.SetIsUseAppDomain(1);
                cDotNetObjectReal2.TransferRealObjectToAppDomain(nDotNetObjectHandle, cDotNetObjectReal);
            }
        }
        return num;
    }

    /// <summary>
    /// An unknown handle writes nothing through pErrorText, so the caller's pointer keeps the value
    /// it had before the call.
    /// </summary>
    internal static unsafe void GetAssemblyErrorText(DotNetInvokerNS.CDotNetInvoker* s, ulong nHandle, char** pErrorText)
    {
        DotNetInvokerNS.CDotNetAssemblyReal cDotNetAssemblyReal = (DotNetInvokerNS.CDotNetAssemblyReal)DotNetInvokerNS.CRealInstanceManager.Get(nHandle);
        if (null != cDotNetAssemblyReal)
        {
            cDotNetAssemblyReal.GetErrorText((IntPtr)pErrorText);
        }
    }

    /// <summary>
    /// Registers an empty object wrapper. It only gets content when CreateInstance fills it;
    /// NewObjectHandle is the variant that registers an already existing value.
    /// </summary>
    internal static unsafe ulong CreateObject(DotNetInvokerNS.CDotNetInvoker* s)
    {
        return DotNetInvokerNS.CRealInstanceManager.Add(new DotNetInvokerNS.CDotNetObjectReal());
    }

    /// <summary>
    /// The domain-side copy is removed only for wrappers with a non-zero mode. The manager entry is
    /// removed in every case, even when the handle resolved to null.
    /// </summary>
    internal static unsafe void DestroyObject(DotNetInvokerNS.CDotNetInvoker* s, ulong nHandle)
    {
        DotNetInvokerNS.CDotNetObjectReal cDotNetObjectReal = (DotNetInvokerNS.CDotNetObjectReal)DotNetInvokerNS.CRealInstanceManager.Get(nHandle);
        if (null != cDotNetObjectReal && 0 != cDotNetObjectReal.GetIsUseAppDomain())
        {
            cDotNetObjectReal.RemoveDomainRealObject(nHandle);
        }
        DotNetInvokerNS.CRealInstanceManager.Remove(nHandle);
    }

    /// <summary>
    /// The wrapper receives its own handle together with the native object value and the
    /// registration id. The result is -1 when the handle is unknown.
    /// </summary>
    internal static unsafe int RegisterObject(DotNetInvokerNS.CDotNetInvoker* s, ulong nHandle, ulong nNativeObject, char* lpRegisterID)
    {
        int result = -1;
        DotNetInvokerNS.CDotNetObjectReal cDotNetObjectReal = (DotNetInvokerNS.CDotNetObjectReal)DotNetInvokerNS.CRealInstanceManager.Get(nHandle);
        if (null != cDotNetObjectReal)
        {
            result = cDotNetObjectReal.RegisterObject(nHandle, nNativeObject, (IntPtr)lpRegisterID);
        }
        return result;
    }

    /// <summary>
    /// Returns -1 for an unknown handle; otherwise returns the wrapper's result for the given
    /// registration id.
    /// </summary>
    internal static unsafe int UnRegisterObject(DotNetInvokerNS.CDotNetInvoker* s, ulong nHandle, char* lpRegisterID)
    {
        int result = -1;
        DotNetInvokerNS.CDotNetObjectReal cDotNetObjectReal = (DotNetInvokerNS.CDotNetObjectReal)DotNetInvokerNS.CRealInstanceManager.Get(nHandle);
        if (null != cDotNetObjectReal)
        {
            result = cDotNetObjectReal.UnRegisterObject((IntPtr)lpRegisterID);
        }
        return result;
    }

    /// <summary>
    /// The property name and value are forwarded as raw pointers without checks here; -1 means the
    /// handle did not resolve.
    /// </summary>
    internal static unsafe int SetProperty(DotNetInvokerNS.CDotNetInvoker* s, ulong nHandle, char* lpPropertyName, DotNetNS.IPBValue* pValue)
    {
        int result = -1;
        DotNetInvokerNS.CDotNetObjectReal cDotNetObjectReal = (DotNetInvokerNS.CDotNetObjectReal)DotNetInvokerNS.CRealInstanceManager.Get(nHandle);
        if (null != cDotNetObjectReal)
        {
            result = cDotNetObjectReal.SetProperty((IntPtr)lpPropertyName, (IntPtr)pValue);
        }
        return result;
    }

    /// <summary>
    /// The element index is forwarded unchecked. Any range check is left to the wrapper's
    /// SetOneDimensionalArrayProperty.
    /// </summary>
    internal static unsafe int SetOneDimensionalArrayProperty(DotNetInvokerNS.CDotNetInvoker* s, ulong nHandle, char* lpPropertyName, int nIndex, DotNetNS.IPBValue* pValue)
    {
        int result = -1;
        DotNetInvokerNS.CDotNetObjectReal cDotNetObjectReal = (DotNetInvokerNS.CDotNetObjectReal)DotNetInvokerNS.CRealInstanceManager.Get(nHandle);
        if (null != cDotNetObjectReal)
        {
            result = cDotNetObjectReal.SetOneDimensionalArrayProperty((IntPtr)lpPropertyName, nIndex, (IntPtr)pValue);
        }
        return result;
    }

    /// <summary>
    /// The result is written through ppReturnValue only by the wrapper. For an unknown handle, -1
    /// is returned and *ppReturnValue is not touched.
    /// </summary>
    internal static unsafe int GetOneDimensionalArrayProperty(DotNetInvokerNS.CDotNetInvoker* s, ulong nHandle, char* lpPropertyName, int nIndex, DotNetNS.IPBValue** ppReturnValue)
    {
        int result = -1;
        DotNetInvokerNS.CDotNetObjectReal cDotNetObjectReal = (DotNetInvokerNS.CDotNetObjectReal)DotNetInvokerNS.CRealInstanceManager.Get(nHandle);
        if (null != cDotNetObjectReal)
        {
            result = cDotNetObjectReal.GetOneDimensionalArrayProperty((IntPtr)lpPropertyName, nIndex, (IntPtr)ppReturnValue);
        }
        return result;
    }

    /// <summary>
    /// Both indices are forwarded in the order given, first then second, with no bounds check in
    /// this method.
    /// </summary>
    internal static unsafe int SetTwoDimensionalArrayProperty(DotNetInvokerNS.CDotNetInvoker* s, ulong nHandle, char* lpPropertyName, int nFirstIndex, int nSecondIndex, DotNetNS.IPBValue* pValue)
    {
        int result = -1;
        DotNetInvokerNS.CDotNetObjectReal cDotNetObjectReal = (DotNetInvokerNS.CDotNetObjectReal)DotNetInvokerNS.CRealInstanceManager.Get(nHandle);
        if (null != cDotNetObjectReal)
        {
            result = cDotNetObjectReal.SetTwoDimensionalArrayProperty((IntPtr)lpPropertyName, nFirstIndex, nSecondIndex, (IntPtr)pValue);
        }
        return result;
    }

    /// <summary>
    /// Returns -1 and writes nothing through ppReturnValue when the handle is unknown; otherwise
    /// returns the wrapper's own result code.
    /// </summary>
    internal static unsafe int GetTwoDimensionalArrayProperty(DotNetInvokerNS.CDotNetInvoker* s, ulong nHandle, char* lpPropertyName, int nFirstIndex, int nSecondIndex, DotNetNS.IPBValue** ppReturnValue)
    {
        int result = -1;
        DotNetInvokerNS.CDotNetObjectReal cDotNetObjectReal = (DotNetInvokerNS.CDotNetObjectReal)DotNetInvokerNS.CRealInstanceManager.Get(nHandle);
        if (null != cDotNetObjectReal)
        {
            result = cDotNetObjectReal.GetTwoDimensionalArrayProperty((IntPtr)lpPropertyName, nFirstIndex, nSecondIndex, (IntPtr)ppReturnValue);
        }
        return result;
    }

    internal static unsafe void GetObjectErrorText(DotNetInvokerNS.CDotNetInvoker* s, ulong nHandle, char** pErrorText)
    {
        DotNetInvokerNS.CDotNetObjectReal cDotNetObjectReal = (DotNetInvokerNS.CDotNetObjectReal)DotNetInvokerNS.CRealInstanceManager.Get(nHandle);
        if (null != cDotNetObjectReal)
        {
            cDotNetObjectReal.GetErrorText((IntPtr)pErrorText);
        }
    }

    /// <summary>
    /// This takes an object handle, not an assembly handle, even though the name mentions the
    /// assembly; the lookup casts to CDotNetObjectReal.
    /// </summary>
    internal static unsafe void GetAssemblyPath(DotNetInvokerNS.CDotNetInvoker* s, ulong nHandle, char** pAssemblyPath)
    {
        DotNetInvokerNS.CDotNetObjectReal cDotNetObjectReal = (DotNetInvokerNS.CDotNetObjectReal)DotNetInvokerNS.CRealInstanceManager.Get(nHandle);
        if (null != cDotNetObjectReal)
        {
            cDotNetObjectReal.GetAssemblyPath((IntPtr)pAssemblyPath);
        }
    }

    /// <summary>
    /// Like GetAssemblyPath, this reads from an object wrapper. An unknown handle leaves
    /// *pClassName as it was.
    /// </summary>
    internal static unsafe void GetClassName(DotNetInvokerNS.CDotNetInvoker* s, ulong nHandle, char** pClassName)
    {
        DotNetInvokerNS.CDotNetObjectReal cDotNetObjectReal = (DotNetInvokerNS.CDotNetObjectReal)DotNetInvokerNS.CRealInstanceManager.Get(nHandle);
        if (null != cDotNetObjectReal)
        {
            cDotNetObjectReal.GetClassName((IntPtr)pClassName);
        }
    }

    /// <summary>
    /// Acts on the CAppDomainContext singleton and does not use s. No handle registrations are
    /// removed from CRealInstanceManager here.
    /// </summary>
    internal static unsafe void UnloadAppDomain(DotNetInvokerNS.CDotNetInvoker* s)
    {
        DotNetInvokerNS.CAppDomainContext.GetInstance().UnLoad();
    }

    /// <summary>
    /// CleanUp is forwarded to the object wrapper, but the handle stays registered. Removing the
    /// handle is left to DestroyObject.
    /// </summary>
    internal static unsafe void CleanUp(DotNetInvokerNS.CDotNetInvoker* s, ulong nHandle)
    {
        DotNetInvokerNS.CDotNetObjectReal cDotNetObjectReal = (DotNetInvokerNS.CDotNetObjectReal)DotNetInvokerNS.CRealInstanceManager.Get(nHandle);
        if (null != cDotNetObjectReal)
        {
            cDotNetObjectReal.CleanUp();
        }
    }
}
