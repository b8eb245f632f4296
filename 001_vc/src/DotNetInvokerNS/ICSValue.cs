/*
 * Abstract value holder that CMethod and CProperty use to move data between host values and
 * managed objects. SetValue takes a managed object, SetCSType can name the type of a null, and
 * GetValue yields the object back. The typed Init and Get members fill or read the holder per host
 * type. Each host type has an Init and a Get for a single value, a one-dimensional array and a
 * two-dimensional array. Every Init takes a by-ref flag that IsRef reports, and every Get returns
 * an int and writes its result through a pointer or ref parameter.
 */
namespace DotNetInvokerNS{

using System;
using System.Runtime.InteropServices;

public abstract unsafe class ICSValue : IDisposable
{
	public abstract void Release();

	/// <summary>
	/// Int is carried as a 16-bit short, unlike Long below, which is a 32-bit int.
	/// </summary>
	public abstract void InitWithInt(short nValue, int bIsRef);
	public abstract int GetInt(short* nValue);
	public abstract void InitWithIntOneDimensionalArray(short[] arrayValue, int bIsRef);
	public abstract int GetIntOneDimensionalArray(ref short[] arrayValue);
	/// <summary>
	/// Two-dimensional forms pass the row and column counts beside the array, and the Get form
	/// writes them back through the lRows and lCols pointers.
	/// </summary>
	public abstract void InitWithIntTwoDimensionalArray(short[,] arrayValue, uint lRows, uint lCols, int bIsRef);
	public abstract int GetIntTwoDimensionalArray(ref short[,] arrayValue, uint* lRows, uint* lCols);

	/// <summary>
	/// UInt is carried as a 16-bit ushort for the single value.
	/// </summary>
	public abstract void InitWithUInt(ushort unValue, int bIsRef);
	public abstract int GetUInt(ushort* unValue);
	public abstract void InitWithUIntOneDimensionalArray(short[] arrayValue, int bIsRef);
	public abstract int GetUIntOneDimensionalArray(ref short[] arrayValue);
	public abstract void InitWithUIntTwoDimensionalArray(short[,] arrayValue, uint lRows, uint lCols, int bIsRef);
	public abstract int GetUIntTwoDimensionalArray(ref short[,] arrayValue, uint* lRows, uint* lCols);

	/// <summary>
	/// Long maps to a 32-bit int and ULong to a 32-bit uint; the 64-bit type is LongLong.
	/// </summary>
	public abstract void InitWithLong(int lValue, int bIsRef);
	public abstract int GetLong(int* lValue);
	public abstract void InitWithLongOneDimensionalArray(int[] arrayValue, int bIsRef);
	public abstract int GetLongOneDimensionalArray(ref int[] arrayValue);
	public abstract void InitWithLongTwoDimensionalArray(int[,] arrayValue, uint lRows, uint lCols, int bIsRef);
	public abstract int GetLongTwoDimensionalArray(ref int[,] arrayValue, uint* lRows, uint* lCols);

	public abstract void InitWithULong(uint ulValue, int bIsRef);
	public abstract int GetULong(uint* ulValue);
	public abstract void InitWithULongOneDimensionalArray(uint[] arrayValue, int bIsRef);
	public abstract int GetULongOneDimensionalArray(ref uint[] arrayValue);
	public abstract void InitWithULongTwoDimensionalArray(uint[,] arrayValue, uint lRows, uint lCols, int bIsRef);
	public abstract int GetULongTwoDimensionalArray(ref uint[,] arrayValue, uint* lRows, uint* lCols);

	public abstract void InitWithLongLong(long llValue, int bIsRef);
	public abstract int GetLongLong(long* llValue);
	public abstract void InitWithLongLongOneDimensionalArray(long[] arrayValue, int bIsRef);
	public abstract int GetLongLongOneDimensionalArray(ref long[] arrayValue);
	public abstract void InitWithLongLongTwoDimensionalArray(long[,] arrayValue, uint lRows, uint lCols, int bIsRef);
	public abstract int GetLongLongTwoDimensionalArray(ref long[,] arrayValue, uint* lRows, uint* lCols);

	/// <summary>
	/// LongPtr is carried as a 32-bit int, the same width as Long.
	/// </summary>
	public abstract void InitWithLongPtr(int lValue, int bIsRef);
	public abstract int GetLongPtr(int* lValue);
	public abstract void InitWithLongPtrOneDimensionalArray(int[] arrayValue, int bIsRef);
	public abstract int GetLongPtrOneDimensionalArray(ref int[] arrayValue);
	public abstract void InitWithLongPtrTwoDimensionalArray(int[,] arrayValue, uint lRows, uint lCols, int bIsRef);
	public abstract int GetLongPtrTwoDimensionalArray(ref int[,] arrayValue, uint* lRows, uint* lCols);

	/// <summary>
	/// Byte is the unsigned 8-bit byte.
	/// </summary>
	public abstract void InitWithByte(byte bValue, int bIsRef);
	public abstract int GetByte(byte* bValue);
	public abstract void InitWithByteOneDimensionalArray(byte[] arrayValue, int bIsRef);
	public abstract int GetByteOneDimensionalArray(ref byte[] arrayValue);
	public abstract void InitWithByteTwoDimensionalArray(byte[,] arrayValue, uint lRows, uint lCols, int bIsRef);
	public abstract int GetByteTwoDimensionalArray(ref byte[,] arrayValue, uint* lRows, uint* lCols);

	/// <summary>
	/// MarshalAs fixes the native form of this bool at one byte when the method is called through
	/// interop.
	/// </summary>
	public abstract void InitWithBoolean([MarshalAs(UnmanagedType.U1)] bool bValue, int bIsRef);
	public abstract int GetBoolean(bool* bValue);
	public abstract void InitWithBooleanOneDimensionalArray(bool[] arrayValue, int bIsRef);
	public abstract int GetBooleanOneDimensionalArray(ref bool[] arrayValue);
	public abstract void InitWithBooleanTwoDimensionalArray(bool[,] arrayValue, uint lRows, uint lCols, int bIsRef);
	public abstract int GetBooleanTwoDimensionalArray(ref bool[,] arrayValue, uint* lRows, uint* lCols);

	/// <summary>
	/// The char parameter is marshalled as an unsigned 16-bit value, one UTF-16 code unit.
	/// </summary>
	public abstract void InitWithChar([MarshalAs(UnmanagedType.U2)] char cValue, int bIsRef);
	public abstract int GetChar(char* cValue);
	public abstract void InitWithCharOneDimensionalArray(char[] arrayValue, int bIsRef);
	public abstract int GetCharOneDimensionalArray(ref char[] arrayValue);
	public abstract void InitWithCharTwoDimensionalArray(char[,] arrayValue, uint lRows, uint lCols, int bIsRef);
	public abstract int GetCharTwoDimensionalArray(ref char[,] arrayValue, uint* lRows, uint* lCols);

	/// <summary>
	/// Strings come back by ref and not through a pointer, like every reference type in this class.
	/// </summary>
	public abstract void InitWithString(string strValue, int bIsRef);
	public abstract int GetString(ref string strValue);
	public abstract void InitWithStringOneDimensionalArray(string[] arrayValue, int bIsRef);
	public abstract int GetStringOneDimensionalArray(ref string[] arrayValue);
	public abstract void InitWithStringTwoDimensionalArray(string[,] arrayValue, uint lRows, uint lCols, int bIsRef);
	public abstract int GetStringTwoDimensionalArray(ref string[,] arrayValue, uint* lRows, uint* lCols);

	/// <summary>
	/// Real is the 32-bit float; Double below is the 64-bit double.
	/// </summary>
	public abstract void InitWithReal(float fValue, int bIsRef);
	public abstract int GetReal(float* fValue);
	public abstract void InitWithRealOneDimensionalArray(float[] arrayValue, int bIsRef);
	public abstract int GetRealOneDimensionalArray(ref float[] arrayValue);
	public abstract void InitWithRealTwoDimensionalArray(float[,] arrayValue, uint lRows, uint lCols, int bIsRef);
	public abstract int GetRealTwoDimensionalArray(ref float[,] arrayValue, uint* lRows, uint* lCols);

	public abstract void InitWithDouble(double dValue, int bIsRef);
	public abstract int GetDouble(double* dValue);
	public abstract void InitWithDoubleOneDimensionalArray(double[] arrayValue, int bIsRef);
	public abstract int GetDoubleOneDimensionalArray(ref double[] arrayValue);
	public abstract void InitWithDoubleTwoDimensionalArray(double[,] arrayValue, uint lRows, uint lCols, int bIsRef);
	public abstract int GetDoubleTwoDimensionalArray(ref double[,] arrayValue, uint* lRows, uint* lCols);

	/// <summary>
	/// Decimal is the managed 128-bit decimal, read back through a pointer.
	/// </summary>
	public abstract void InitWithDecimal(decimal dValue, int bIsRef);
	public abstract int GetDecimal(decimal* dValue);
	public abstract void InitWithDecimalOneDimensionalArray(decimal[] arrayValue, int bIsRef);
	public abstract int GetDecimalOneDimensionalArray(ref decimal[] arrayValue);
	public abstract void InitWithDecimalTwoDimensionalArray(decimal[,] arrayValue, uint lRows, uint lCols, int bIsRef);
	public abstract int GetDecimalTwoDimensionalArray(ref decimal[,] arrayValue, uint* lRows, uint* lCols);

	/// <summary>
	/// Date, Time and DateTime are carried as strings, and their text format is not fixed by this
	/// class.
	/// </summary>
	public abstract void InitWithDate(string strDate, int bIsRef);
	public abstract int GetDate(ref string strDate);
	public abstract void InitWithDateOneDimensionalArray(string[] arrayValue, int bIsRef);
	public abstract int GetDateOneDimensionalArray(ref string[] arrayValue);
	public abstract void InitWithDateTwoDimensionalArray(string[,] arrayValue, uint lRows, uint lCols, int bIsRef);
	public abstract int GetDateTwoDimensionalArray(ref string[,] arrayValue, uint* lRows, uint* lCols);

	public abstract void InitWithTime(string strTime, int bIsRef);
	public abstract int GetTime(ref string strTime);
	public abstract void InitWithTimeOneDimensionalArray(string[] arrayValue, int bIsRef);
	public abstract int GetTimeOneDimensionalArray(ref string[] arrayValue);
	public abstract void InitWithTimeTwoDimensionalArray(string[,] arrayValue, uint lRows, uint lCols, int bIsRef);
	public abstract int GetTimeTwoDimensionalArray(ref string[,] arrayValue, uint* lRows, uint* lCols);

	public abstract void InitWithDateTime(string strDateTime, int bIsRef);
	public abstract int GetDateTime(ref string strDateTime);
	public abstract void InitWithDateTimeOneDimensionalArray(string[] arrayValue, int bIsRef);
	public abstract int GetDateTimeOneDimensionalArray(ref string[] arrayValue);
	public abstract void InitWithDateTimeTwoDimensionalArray(string[,] arrayValue, uint lRows, uint lCols, int bIsRef);
	public abstract int GetDateTimeTwoDimensionalArray(ref string[,] arrayValue, uint* lRows, uint* lCols);

	/// <summary>
	/// Blob is a byte array and has no separate one-dimensional array form. Its two-dimensional
	/// form uses byte[,], like the Byte group.
	/// </summary>
	public abstract void InitWithBlob(byte[] arrayValue, int bIsRef);
	public abstract int GetBlob(ref byte[] arrayValue);
	public abstract void InitWithBlobTwoDimensionalArray(byte[,] arrayValue, uint lRows, uint lCols, int bIsRef);
	public abstract int GetBlobTwoDimensionalArray(ref byte[,] arrayValue, uint* lRows, uint* lCols);

	/// <summary>
	/// These members report the host type code and name, the by-ref flag, the null state and the
	/// managed type. CProperty treats a nonzero IsNull as null.
	/// </summary>
	public abstract int GetPBType();
	public abstract string GetPBTypeString();
	public abstract int IsRef();
	public abstract void SetRef(int bIsRef);
	public abstract int IsNull();
	public abstract void SetNull();
	/// <summary>
	/// SetCSType lets a null value still carry a managed type. CMethod and CProperty call it after
	/// setting a null so the host sees a typed null.
	/// </summary>
	public abstract void SetCSType(Type tType);
	public abstract Type GetCSType();
	/// <summary>
	/// Array shape queries; rows and cols are unsigned, matching the parameters of the
	/// two-dimensional forms.
	/// </summary>
	public abstract int IsArrayArray();
	public abstract int IsArray();
	public abstract int GetArrayCount();
	public abstract int GetArrayDimensional();
	public abstract int IsOneDimensionalArray();
	public abstract int IsTwoDimensionalArray();
	public abstract uint GetArrayRows();
	public abstract uint GetArrayCols();
	/// <summary>
	/// SetValue and GetValue are the untyped path used for reflection arguments and results, as
	/// opposed to the typed Init and Get pairs.
	/// </summary>
	public abstract void SetValue(object objValue);
	public abstract object GetValue();

	public ICSValue()
	{
	}

	/// <summary>
	/// This does nothing here, and Dispose does not call the abstract Release.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
	}

	public void Dispose()
	{
		Dispose(true);
		// No finalizer is declared in this class, so suppressing finalization only matters for
		// subclasses that add one.
		GC.SuppressFinalize(this);
	}
}
}
