// Stands in for PowerBuilder's native values that its runtime hands to the invoker: IPBValue (one script value,
// scalar or 1-/2-D array), IPBArgumentList (a call's arguments) and the native object that RegisterObject gets
// (its TriggerEvent fires a PowerBuilder user event). Like the native ones they live in unmanaged memory, so a
// pointer to them works in any application domain.
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using DotNetInvokerNS;

namespace DotNetNS
{
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct IPBValue
    {
        public int Type;          // DataType.PBTYPE_*
        public int IsRef;
        public int IsNull;
        public int Dimensional;   // DataType.ARRAY_DIMENSIONAL_*
        public uint Rows;
        public uint Cols;
        public int Count;         // elements of an array, bytes of a blob
        public long Integer;
        public double Real;
        public decimal Decimal;
        public char* Text;
        public byte* Blob;
        public IPBValue** Items;  // array elements, row by row

        public static IPBValue* Create(int nType, object objValue, int bIsRef = 0)
        {
            IPBValue* p = (IPBValue*)Marshal.AllocHGlobal(sizeof(IPBValue));
            *p = default(IPBValue);
            p->Type = nType;
            p->IsRef = bIsRef;
            p->Set(objValue);
            return p;
        }

        /// <summary>
        /// An array (other than a blob's byte[]) becomes one element value per item; a 2-D array keeps its shape.
        /// </summary>
        public void Set(object objValue)
        {
            Array arr = objValue as Array;
            if (null == objValue)
            {
                IsNull = Constants.TRUE;
            }
            else if (null != arr && !(Type == DataType.PBTYPE_BLOB && objValue is byte[]))
            {
                Dimensional = arr.Rank;
                Count = arr.Length;
                Rows = (uint)arr.GetLength(0);
                Cols = arr.Rank == 2 ? (uint)arr.GetLength(1) : 0;
                Items = (IPBValue**)Marshal.AllocHGlobal(Math.Max(1, Count) * sizeof(IPBValue*));
                int i = 0;
                foreach (object item in arr)
                    Items[i++] = Create(Type, item);
            }
            else if (Type == DataType.PBTYPE_REAL || Type == DataType.PBTYPE_DOUBLE)
                Real = Convert.ToDouble(objValue, CultureInfo.InvariantCulture);
            else if (Type == DataType.PBTYPE_DECIMAL)
                Decimal = Convert.ToDecimal(objValue, CultureInfo.InvariantCulture);
            else if (Type == DataType.PBTYPE_STRING || Type == DataType.PBTYPE_DATE || Type == DataType.PBTYPE_TIME || Type == DataType.PBTYPE_DATETIME)
                Text = (char*)Marshal.StringToHGlobalUni(Convert.ToString(objValue, CultureInfo.InvariantCulture));
            else if (Type == DataType.PBTYPE_BLOB)
            {
                byte[] bytes = (byte[])objValue;
                Count = bytes.Length;
                Blob = (byte*)Marshal.AllocHGlobal(Math.Max(1, Count));
                Marshal.Copy(bytes, 0, (IntPtr)Blob, Count);
            }
            else
                Integer = objValue is ulong ? unchecked((long)(ulong)objValue) : Convert.ToInt64(objValue, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The value as the .NET type that stands for its script type (int = short, long = int, date = string...).
        /// </summary>
        public object GetValue()
        {
            if (Dimensional != DataType.ARRAY_DIMENSIONAL_0 && null != Items)
            {
                Array arr = Dimensional == DataType.ARRAY_DIMENSIONAL_2
                    ? Array.CreateInstance(ClrType(Type), (int)Rows, (int)Cols)
                    : Array.CreateInstance(ClrType(Type), Count);
                for (int i = 0; i < Count; i++)
                {
                    object item = Items[i]->GetValue();
                    if (null == item)
                        continue;
                    if (Dimensional == DataType.ARRAY_DIMENSIONAL_2)
                        arr.SetValue(item, i / (int)Cols, i % (int)Cols);
                    else
                        arr.SetValue(item, i);
                }
                return arr;
            }
            if (IsNull != Constants.FALSE)
                return null;
            switch (Type)
            {
                case DataType.PBTYPE_INT: return (short)Integer;
                case DataType.PBTYPE_UINT: return (ushort)Integer;
                case DataType.PBTYPE_DWORD: case DataType.PBTYPE_LONGPTR: return (int)Integer;
                case DataType.PBTYPE_UDWORD: return (uint)Integer;
                case DataType.PBTYPE_LONGLONG: return Integer;
                case DataType.PBTYPE_BYTE: return (byte)Integer;
                case DataType.PBTYPE_BOOL: return Integer != 0;
                case DataType.PBTYPE_CHAR: return (char)Integer;
                case DataType.PBTYPE_REAL: return (float)Real;
                case DataType.PBTYPE_DOUBLE: return Real;
                case DataType.PBTYPE_DECIMAL: return Decimal;
                case DataType.PBTYPE_OBJECT: return (ulong)Integer;
                case DataType.PBTYPE_BLOB:
                    byte[] bytes = new byte[Count];
                    if (Count > 0)
                        Marshal.Copy((IntPtr)Blob, bytes, 0, Count);
                    return bytes;
                default: return null == Text ? null : new string(Text);
            }
        }

        private static Type ClrType(int nType)
        {
            IPBValue probe = default(IPBValue);
            probe.Type = nType;
            object sample = probe.GetValue();
            return null == sample ? typeof(string) : sample.GetType();
        }

        public static void Free(IPBValue* p)
        {
            if (null == p)
                return;
            for (int i = 0; null != p->Items && i < p->Count; i++)
                Free(p->Items[i]);
            Marshal.FreeHGlobal((IntPtr)p->Items);
            Marshal.FreeHGlobal((IntPtr)p->Text);
            Marshal.FreeHGlobal((IntPtr)p->Blob);
            Marshal.FreeHGlobal((IntPtr)p);
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct IPBArgumentList
    {
        public int Count;
        public IPBValue** Items;

        public static IPBArgumentList* Create(params IntPtr[] arrValues)
        {
            IPBArgumentList* p = (IPBArgumentList*)Marshal.AllocHGlobal(sizeof(IPBArgumentList));
            p->Count = arrValues.Length;
            p->Items = (IPBValue**)Marshal.AllocHGlobal(Math.Max(1, p->Count) * sizeof(IPBValue*));
            for (int i = 0; i < p->Count; i++)
                p->Items[i] = (IPBValue*)arrValues[i];
            return p;
        }
    }

    /// <summary>
    /// The PowerBuilder object behind RegisterObject's nNativeObject handle. TriggerEvent(self, event, param,
    /// &amp;returnValue) returns the script event's status; a return text it sets stays owned by the host.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct IPBObject
    {
        public void* pfnTriggerEvent;   // delegate*<IPBObject*, char*, char*, char**, int>

        public int TriggerEvent(char* lpEventName, char* lpEventParam, char** ppReturnValue)
        {
            fixed (IPBObject* self = &this)
                return ((delegate*<IPBObject*, char*, char*, char**, int>)pfnTriggerEvent)(self, lpEventName, lpEventParam, ppReturnValue);
        }
    }
}
