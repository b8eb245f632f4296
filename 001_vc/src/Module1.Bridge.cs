/*
 * Builds the exported invoker block: an unmanaged vtable whose slots point at static Module1
 * methods, so a host calling inv->Slot(...) lands in them with the invoker pointer as the first
 * argument. The object slots in this file look the handle up in CRealInstanceManager and forward
 * the name and raw pointers to the CDotNetObjectReal found there. Incoming arguments become
 * ICSValue objects in FromPBValue, picked by the value's script type code and dimension. Results
 * go back through ToPBValue into a freshly created IPBValue, and the array converters each only
 * stamp a type code on that value and store the array.
 */
using System;
using System.Runtime.InteropServices;
using DotNetInvokerNS;
using DotNetNS;

// The invoker's own Module1 members that the decompiled text lacks, written from their callers: the exported
// invoker object (dotNetInvoker) and its vtable, the two missing slots (InvokeMethod, GetProperty), the value
// bridge behind CCSValue.FromPBValue/ToPBValue and the array converters that One/TwoDimensionalArrayToPBValue dispatch to.
internal partial class Module1
{
    /// <summary>
    /// Built once when Module1's static fields are initialized; every host call shares this block
    /// and its vtable.
    /// </summary>
    internal static unsafe DotNetInvokerNS.CDotNetInvoker* dotNetInvoker = NewDotNetInvoker();

    /// <summary>
    /// The slots are in the order of the thunks' obfuscated names in the decompiled text, dhv to dip (dic and dig
    /// being the two missing ones).
    /// </summary>
    private static unsafe DotNetInvokerNS.CDotNetInvoker* NewDotNetInvoker()
    {
        // The vtable lives in unmanaged memory, which the garbage collector never moves, so the
        // host can keep its address and its slot pointers.
        IDotNetInvokerVtbl* vtbl = (IDotNetInvokerVtbl*)Marshal.AllocHGlobal(sizeof(IDotNetInvokerVtbl));
        // Each slot is a static method's address, taken through a function-pointer type whose
        // first parameter is the invoker. The (void*) cast drops that type, so the compiler no
        // longer checks it against the signature a caller uses, and a slot whose parameters differ
        // from the caller's would be called with the wrong arguments.
        vtbl->CreateAssembly = (void*)(delegate*<CDotNetInvoker*, ulong>)&CreateAssembly;
        vtbl->DestroyAssembly = (void*)(delegate*<CDotNetInvoker*, ulong, void>)&DestroyAssembly;
        vtbl->LoadAssembly = (void*)(delegate*<CDotNetInvoker*, ulong, char*, int, int>)&LoadAssembly;
        vtbl->CreateInstance = (void*)(delegate*<CDotNetInvoker*, ulong, char*, ulong, IPBArgumentList*, int>)&CreateInstance;
        vtbl->GetAssemblyErrorText = (void*)(delegate*<CDotNetInvoker*, ulong, char**, void>)&GetAssemblyErrorText;
        vtbl->CreateObject = (void*)(delegate*<CDotNetInvoker*, ulong>)&CreateObject;
        vtbl->DestroyObject = (void*)(delegate*<CDotNetInvoker*, ulong, void>)&DestroyObject;
        // InvokeMethod and GetProperty return their result through an IPBValue**, the same
        // out-pointer form the array getters use.
        vtbl->InvokeMethod = (void*)(delegate*<CDotNetInvoker*, ulong, char*, IPBArgumentList*, IPBValue**, int>)&InvokeMethod;
        vtbl->RegisterObject = (void*)(delegate*<CDotNetInvoker*, ulong, ulong, char*, int>)&RegisterObject;
        vtbl->UnRegisterObject = (void*)(delegate*<CDotNetInvoker*, ulong, char*, int>)&UnRegisterObject;
        vtbl->SetProperty = (void*)(delegate*<CDotNetInvoker*, ulong, char*, IPBValue*, int>)&SetProperty;
        vtbl->GetProperty = (void*)(delegate*<CDotNetInvoker*, ulong, char*, IPBValue**, int>)&GetProperty;
        vtbl->SetOneDimensionalArrayProperty = (void*)(delegate*<CDotNetInvoker*, ulong, char*, int, IPBValue*, int>)&SetOneDimensionalArrayProperty;
        vtbl->GetOneDimensionalArrayProperty = (void*)(delegate*<CDotNetInvoker*, ulong, char*, int, IPBValue**, int>)&GetOneDimensionalArrayProperty;
        vtbl->SetTwoDimensionalArrayProperty = (void*)(delegate*<CDotNetInvoker*, ulong, char*, int, int, IPBValue*, int>)&SetTwoDimensionalArrayProperty;
        vtbl->GetTwoDimensionalArrayProperty = (void*)(delegate*<CDotNetInvoker*, ulong, char*, int, int, IPBValue**, int>)&GetTwoDimensionalArrayProperty;
        vtbl->GetObjectErrorText = (void*)(delegate*<CDotNetInvoker*, ulong, char**, void>)&GetObjectErrorText;
        vtbl->GetAssemblyPath = (void*)(delegate*<CDotNetInvoker*, ulong, char**, void>)&GetAssemblyPath;
        vtbl->GetClassName = (void*)(delegate*<CDotNetInvoker*, ulong, char**, void>)&GetClassName;
        vtbl->UnloadAppDomain = (void*)(delegate*<CDotNetInvoker*, void>)&UnloadAppDomain;
        vtbl->CleanUp = (void*)(delegate*<CDotNetInvoker*, ulong, void>)&CleanUp;
        // Only Base.lpVtbl is set. The two slot methods in this file ignore s and take their state
        // from the handle instead.
        DotNetInvokerNS.CDotNetInvoker* invoker = (DotNetInvokerNS.CDotNetInvoker*)Marshal.AllocHGlobal(sizeof(DotNetInvokerNS.CDotNetInvoker));
        invoker->Base.lpVtbl = vtbl;
        return invoker;
    }

    internal static unsafe int InvokeMethod(DotNetInvokerNS.CDotNetInvoker* s, ulong nHandle, char* lpMethodName, DotNetNS.IPBArgumentList* pArgList, DotNetNS.IPBValue** ppReturnValue)
    {
        // -1 is returned when the handle finds nothing. The cast is a hard one, so a handle that
        // maps to another kind of entry throws InvalidCastException instead of returning -1.
        int result = -1;
        DotNetInvokerNS.CDotNetObjectReal cDotNetObjectReal = (DotNetInvokerNS.CDotNetObjectReal)DotNetInvokerNS.CRealInstanceManager.Get(nHandle);
        if (null != cDotNetObjectReal)
        {
            // The pointers cross as IntPtr, and the object's return code is returned as is.
            result = cDotNetObjectReal.InvokeMethod((IntPtr)lpMethodName, (IntPtr)pArgList, (IntPtr)ppReturnValue);
        }
        return result;
    }

    internal static unsafe int GetProperty(DotNetInvokerNS.CDotNetInvoker* s, ulong nHandle, char* lpPropertyName, DotNetNS.IPBValue** ppReturnValue)
    {
        // Same lookup and -1 default as InvokeMethod, with no argument list.
        int result = -1;
        DotNetInvokerNS.CDotNetObjectReal cDotNetObjectReal = (DotNetInvokerNS.CDotNetObjectReal)DotNetInvokerNS.CRealInstanceManager.Get(nHandle);
        if (null != cDotNetObjectReal)
        {
            result = cDotNetObjectReal.GetProperty((IntPtr)lpPropertyName, (IntPtr)ppReturnValue);
        }
        return result;
    }

    /// <summary>
    /// Host value to invoker value. The Init method that fits the script type keeps that type's code; a
    /// .NET object travels as its handle in the instance table; a null value gives an empty CCSValue.
    /// </summary>
    internal static unsafe DotNetInvokerNS.ICSValue FromPBValue(DotNetNS.IPBValue* pValue)
    {
        // A null pointer gives null. That differs from a value whose content is null, which still
        // gets a CCSValue carrying its by-ref flag.
        if (null == pValue)
        {
            return null;
        }
        DotNetInvokerNS.ICSValue csValue = new DotNetInvokerNS.CCSValue();
        object v = pValue->GetValue();
        int r = pValue->IsRef;
        // rows and cols are read up front, but only the two-dimensional Init calls use them.
        uint rows = pValue->Rows, cols = pValue->Cols;
        // one is true only for ARRAY_DIMENSIONAL_1, so any dimension that is neither 0 nor 1 falls
        // to the two-dimensional calls below.
        bool one = DataType.ARRAY_DIMENSIONAL_1 == pValue->Dimensional;
        // The by-ref flag is set before the null check, so an empty CCSValue still reports whether
        // the argument was passed by reference.
        csValue.SetRef(r);
        if (null == v)
        {
            return csValue;
        }
        if (DataType.ARRAY_DIMENSIONAL_0 == pValue->Dimensional)
        {
            // Each case unboxes v to exactly the type the host boxed it as, and an unbox to any
            // other type throws InvalidCastException. For example, V(PBTYPE_DWORD, 100) boxes an
            // int, so (int)v gives 100 and InitWithLong stores it with r.
            switch (pValue->Type)
            {
                // INT arrives as a boxed short and UINT as a boxed ushort, the 16-bit types.
                case DataType.PBTYPE_INT: csValue.InitWithInt((short)v, r); break;
                case DataType.PBTYPE_UINT: csValue.InitWithUInt((ushort)v, r); break;
                case DataType.PBTYPE_DWORD: csValue.InitWithLong((int)v, r); break;
                case DataType.PBTYPE_UDWORD: csValue.InitWithULong((uint)v, r); break;
                case DataType.PBTYPE_LONGLONG: csValue.InitWithLongLong((long)v, r); break;
                // LONGPTR is unboxed as int, like DWORD; only the Init method tells the two apart.
                case DataType.PBTYPE_LONGPTR: csValue.InitWithLongPtr((int)v, r); break;
                case DataType.PBTYPE_BYTE: csValue.InitWithByte((byte)v, r); break;
                case DataType.PBTYPE_BOOL: csValue.InitWithBoolean((bool)v, r); break;
                case DataType.PBTYPE_CHAR: csValue.InitWithChar((char)v, r); break;
                case DataType.PBTYPE_STRING: csValue.InitWithString((string)v, r); break;
                case DataType.PBTYPE_REAL: csValue.InitWithReal((float)v, r); break;
                case DataType.PBTYPE_DOUBLE: csValue.InitWithDouble((double)v, r); break;
                case DataType.PBTYPE_DECIMAL: csValue.InitWithDecimal((decimal)v, r); break;
                // Dates and times arrive as strings, not DateTime, and are handed on as strings.
                case DataType.PBTYPE_DATE: csValue.InitWithDate((string)v, r); break;
                case DataType.PBTYPE_TIME: csValue.InitWithTime((string)v, r); break;
                case DataType.PBTYPE_DATETIME: csValue.InitWithDateTime((string)v, r); break;
                case DataType.PBTYPE_BLOB: csValue.InitWithBlob((byte[])v, r); break;
                case DataType.PBTYPE_OBJECT:
                    // An object argument holds a handle into the instance table, unboxed as ulong.
                    // The as cast gives null for an entry of another kind, and a handle with no
                    // entry also yields a null value instead of an error.
                    DotNetInvokerNS.CDotNetObjectReal objectReal = DotNetInvokerNS.CRealInstanceManager.Get((ulong)v) as DotNetInvokerNS.CDotNetObjectReal;
                    csValue.SetValue(null == objectReal ? null : objectReal.GetDotNetClass());
                    break;
                // Type codes with no case keep the raw value through SetValue.
                default: csValue.SetValue(v); break;
            }
            return csValue;
        }
        // For arrays, the same type code picks a pair of Init methods and one chooses between
        // them. For example, a DWORD array marked ARRAY_DIMENSIONAL_1 must be an int[], while any
        // other rank must be an int[,] passed along with rows and cols.
        switch (pValue->Type)
        {
            case DataType.PBTYPE_INT: if (one) csValue.InitWithIntOneDimensionalArray((short[])v, r); else csValue.InitWithIntTwoDimensionalArray((short[,])v, rows, cols, r); break;
            case DataType.PBTYPE_UINT: if (one) csValue.InitWithUIntOneDimensionalArray((short[])v, r); else csValue.InitWithUIntTwoDimensionalArray((short[,])v, rows, cols, r); break;
            case DataType.PBTYPE_DWORD: if (one) csValue.InitWithLongOneDimensionalArray((int[])v, r); else csValue.InitWithLongTwoDimensionalArray((int[,])v, rows, cols, r); break;
            case DataType.PBTYPE_UDWORD: if (one) csValue.InitWithULongOneDimensionalArray((uint[])v, r); else csValue.InitWithULongTwoDimensionalArray((uint[,])v, rows, cols, r); break;
            case DataType.PBTYPE_LONGLONG: if (one) csValue.InitWithLongLongOneDimensionalArray((long[])v, r); else csValue.InitWithLongLongTwoDimensionalArray((long[,])v, rows, cols, r); break;
            case DataType.PBTYPE_LONGPTR: if (one) csValue.InitWithLongPtrOneDimensionalArray((int[])v, r); else csValue.InitWithLongPtrTwoDimensionalArray((int[,])v, rows, cols, r); break;
            case DataType.PBTYPE_BYTE: if (one) csValue.InitWithByteOneDimensionalArray((byte[])v, r); else csValue.InitWithByteTwoDimensionalArray((byte[,])v, rows, cols, r); break;
            case DataType.PBTYPE_BOOL: if (one) csValue.InitWithBooleanOneDimensionalArray((bool[])v, r); else csValue.InitWithBooleanTwoDimensionalArray((bool[,])v, rows, cols, r); break;
            case DataType.PBTYPE_CHAR: if (one) csValue.InitWithCharOneDimensionalArray((char[])v, r); else csValue.InitWithCharTwoDimensionalArray((char[,])v, rows, cols, r); break;
            case DataType.PBTYPE_STRING: if (one) csValue.InitWithStringOneDimensionalArray((string[])v, r); else csValue.InitWithStringTwoDimensionalArray((string[,])v, rows, cols, r); break;
            case DataType.PBTYPE_REAL: if (one) csValue.InitWithRealOneDimensionalArray((float[])v, r); else csValue.InitWithRealTwoDimensionalArray((float[,])v, rows, cols, r); break;
            case DataType.PBTYPE_DOUBLE: if (one) csValue.InitWithDoubleOneDimensionalArray((double[])v, r); else csValue.InitWithDoubleTwoDimensionalArray((double[,])v, rows, cols, r); break;
            case DataType.PBTYPE_DECIMAL: if (one) csValue.InitWithDecimalOneDimensionalArray((decimal[])v, r); else csValue.InitWithDecimalTwoDimensionalArray((decimal[,])v, rows, cols, r); break;
            case DataType.PBTYPE_DATE: if (one) csValue.InitWithDateOneDimensionalArray((string[])v, r); else csValue.InitWithDateTwoDimensionalArray((string[,])v, rows, cols, r); break;
            case DataType.PBTYPE_TIME: if (one) csValue.InitWithTimeOneDimensionalArray((string[])v, r); else csValue.InitWithTimeTwoDimensionalArray((string[,])v, rows, cols, r); break;
            case DataType.PBTYPE_DATETIME: if (one) csValue.InitWithDateTimeOneDimensionalArray((string[])v, r); else csValue.InitWithDateTimeTwoDimensionalArray((string[,])v, rows, cols, r); break;
            // BLOB and OBJECT have no array case here, so such arrays are stored as they are
            // through SetValue.
            default: csValue.SetValue(v); break;
        }
        return csValue;
    }

    /// <summary>
    /// Invoker value to a new host value (the caller frees it with IPBValue.Free). Arrays go through ArrayToPBValueByRank; a
    /// .NET object that has no script type is registered by NewObjectHandle and travels as its handle.
    /// </summary>
    internal static unsafe DotNetNS.IPBValue* ToPBValue(DotNetInvokerNS.ICSValue pCSValue)
    {
        // The result starts as a PBTYPE_NULL value, so even a null pCSValue returns a real
        // IPBValue and not a null pointer.
        DotNetNS.IPBValue* pPBValue = DotNetNS.IPBValue.Create(DataType.PBTYPE_NULL, null);
        if (null == pCSValue)
        {
            return pPBValue;
        }
        object objValue = pCSValue.GetValue();
        // Type and IsRef are copied before the content, so a null content still keeps its script
        // type and by-ref flag.
        pPBValue->Type = pCSValue.GetPBType();
        pPBValue->IsRef = pCSValue.IsRef();
        if (null != objValue)
        {
            // IsNull is cleared only when there is content.
            pPBValue->IsNull = Constants.FALSE;
            // The Array test comes before the OBJECT test, so an array is routed by rank even when
            // its type code is OBJECT.
            if (objValue is Array)
            {
                ArrayToPBValueByRank(objValue, pPBValue);
            }
            else if (DataType.PBTYPE_OBJECT == pPBValue->Type)
            {
                // The object is added to the instance table by NewObjectHandle, and the host gets
                // back that handle, the same kind FromPBValue looks up for OBJECT arguments.
                pPBValue->Set(NewObjectHandle(objValue, objValue.GetType()));
            }
            else
            {
                pPBValue->Set(objValue);
            }
        }
        return pPBValue;
    }

    /// <summary>
    /// Overwrites the Type copied from GetPBType with the code for the array's element type, then
    /// stores the array object itself.
    /// </summary>
    private static unsafe void ArrayToPBValue(object objValue, int nPBType, IPBValue* pPBValue)
    {
        pPBValue->Type = nPBType;
        pPBValue->Set(objValue);
    }

    /// <summary>
    /// The converters differ only in the type code they pass. Nullable element types map to the
    /// same code as their plain ones; for example, both DateTime arrays give PBTYPE_DATETIME.
    /// </summary>
    internal static unsafe void NullableDateTimeOneDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_DATETIME, p);
    internal static unsafe void NullableByteOneDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_BYTE, p);
    /// <summary>
    /// A one-dimensional byte array and an array of byte arrays are both sent as BLOB, not as BYTE.
    /// </summary>
    internal static unsafe void ByteOneDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_BLOB, p);
    internal static unsafe void ByteArrayOneDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_BLOB, p);
    internal static unsafe void NullableCharOneDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_CHAR, p);
    internal static unsafe void NullableInt16OneDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_INT, p);
    internal static unsafe void NullableUInt16OneDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_UINT, p);
    internal static unsafe void NullableInt32OneDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_DWORD, p);
    internal static unsafe void NullableUInt32OneDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_UDWORD, p);
    internal static unsafe void NullableInt64OneDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_LONGLONG, p);
    /// <summary>
    /// Unsigned 64-bit elements share PBTYPE_LONGLONG with the signed ones.
    /// </summary>
    internal static unsafe void NullableUInt64OneDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_LONGLONG, p);
    internal static unsafe void NullableSingleOneDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_REAL, p);
    internal static unsafe void NullableDoubleOneDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_DOUBLE, p);
    internal static unsafe void NullableDecimalOneDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_DECIMAL, p);
    internal static unsafe void StringOneDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_STRING, p);
    internal static unsafe void NullableBooleanOneDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_BOOL, p);
    internal static unsafe void DateTimeOneDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_DATETIME, p);
    internal static unsafe void CharOneDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_CHAR, p);
    internal static unsafe void Int16OneDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_INT, p);
    internal static unsafe void UInt16OneDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_UINT, p);
    internal static unsafe void Int32OneDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_DWORD, p);
    internal static unsafe void UInt32OneDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_UDWORD, p);
    internal static unsafe void Int64OneDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_LONGLONG, p);
    internal static unsafe void UInt64OneDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_LONGLONG, p);
    internal static unsafe void SingleOneDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_REAL, p);
    internal static unsafe void DoubleOneDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_DOUBLE, p);
    internal static unsafe void DecimalOneDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_DECIMAL, p);
    internal static unsafe void BooleanOneDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_BOOL, p);

    internal static unsafe void NullableDateTimeTwoDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_DATETIME, p);
    internal static unsafe void NullableByteTwoDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_BYTE, p);
    /// <summary>
    /// An array of byte arrays is BLOB in the two-dimensional group as well.
    /// </summary>
    internal static unsafe void ByteArrayTwoDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_BLOB, p);
    internal static unsafe void NullableCharTwoDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_CHAR, p);
    internal static unsafe void NullableInt16TwoDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_INT, p);
    internal static unsafe void NullableUInt16TwoDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_UINT, p);
    internal static unsafe void NullableInt32TwoDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_DWORD, p);
    internal static unsafe void NullableUInt32TwoDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_UDWORD, p);
    internal static unsafe void NullableInt64TwoDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_LONGLONG, p);
    internal static unsafe void NullableUInt64TwoDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_LONGLONG, p);
    internal static unsafe void NullableSingleTwoDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_REAL, p);
    internal static unsafe void NullableDoubleTwoDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_DOUBLE, p);
    internal static unsafe void NullableDecimalTwoDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_DECIMAL, p);
    internal static unsafe void StringTwoDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_STRING, p);
    internal static unsafe void NullableBooleanTwoDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_BOOL, p);
    internal static unsafe void DateTimeTwoDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_DATETIME, p);
    /// <summary>
    /// A two-dimensional byte array gets PBTYPE_BYTE, unlike the one-dimensional byte[], which
    /// becomes BLOB.
    /// </summary>
    internal static unsafe void ByteTwoDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_BYTE, p);
    internal static unsafe void CharTwoDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_CHAR, p);
    internal static unsafe void Int16TwoDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_INT, p);
    internal static unsafe void UInt16TwoDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_UINT, p);
    internal static unsafe void Int32TwoDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_DWORD, p);
    internal static unsafe void UInt32TwoDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_UDWORD, p);
    internal static unsafe void Int64TwoDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_LONGLONG, p);
    internal static unsafe void UInt64TwoDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_LONGLONG, p);
    internal static unsafe void SingleTwoDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_REAL, p);
    internal static unsafe void DoubleTwoDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_DOUBLE, p);
    internal static unsafe void DecimalTwoDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_DECIMAL, p);
    /// <summary>
    /// Apart from the byte case, the two-dimensional group matches the one-dimensional one code for
    /// code, so a change of rank changes which converter runs but not the type code.
    /// </summary>
    internal static unsafe void BooleanTwoDimensionalArrayToPBValue(object o, IPBValue* p) => ArrayToPBValue(o, DataType.PBTYPE_BOOL, p);
}
