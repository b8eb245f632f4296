using System;
using System.Runtime.InteropServices;

using System.Diagnostics.CodeAnalysis;
namespace DotNetInvokerNS
{
    /// <summary>
    /// Which typed getter succeeds depends only on m_nPBType, not on the runtime type held in
    /// m_objValue. Whoever changes one of them has to keep the two consistent.
    /// </summary>
    public class CCSValue : ICSValue
    {
        /// <summary>
        /// Type code that every typed getter compares against. ResetValue and ResetArray set it
        /// verbatim; SetCSType derives it from m_tCSType through GetPBType.
        /// </summary>
        private int               m_nPBType;
        /// <summary>
        /// By-reference flag exactly as the caller passed it to an initializer or to SetRef. IsRef
        /// returns it unchanged.
        /// </summary>
        private int               m_bIsRef;
        /// <summary>
        /// TRUE after ResetArray and FALSE after ResetValue. SetValue and SetCSType leave it as it
        /// was.
        /// </summary>
        private int               m_bIsArray;
        /// <summary>
        /// One of the DataType.ARRAY_DIMENSIONAL_* values chosen by the last initializer. It is
        /// never recomputed from the stored value.
        /// </summary>
        private int               m_nArrayDimensional;
        /// <summary>
        /// Row count given to a two-dimensional initializer. Scalar and one-dimensional
        /// initializers set it to zero.
        /// </summary>
        private UInt32            m_lRows;
        /// <summary>
        /// Column count, with the same rules as m_lRows.
        /// </summary>
        private UInt32            m_lCols;
        /// <summary>
        /// The wrapped value: a boxed scalar, a string or an array reference. When it is null,
        /// IsNull reports TRUE.
        /// </summary>
        private System.Object     m_objValue;
        /// <summary>
        /// Runtime type of the last non-null value stored, or whatever was passed to SetCSType.
        /// GetPBType, GetPBTypeString and the IsArray family read this field, not m_objValue.
        /// </summary>
        private System.Type       m_tCSType;

        /// <summary>
        /// Does nothing. Every field is a managed value or reference, so there is nothing to
        /// release here.
        /// </summary>
        public override void Release()
        {
        }

        /// <summary>
        /// Turns an unmanaged IPBValue into an ICSValue by forwarding to Module1 unchanged.
        /// </summary>
        public static unsafe ICSValue FromPBValue( DotNetNS.IPBValue* pValue )
        {
            return Module1.FromPBValue( pValue );
        }
        /// <summary>
        /// Reverse of FromPBValue: hands the wrapper to Module1 and returns the IPBValue pointer it
        /// produces.
        /// </summary>
        public static unsafe DotNetNS.IPBValue *ToPBValue( ICSValue pCSValue )
        {
            return Module1.ToPBValue( pCSValue );
        }
        /// <summary>
        /// Every scalar initializer works like this. ResetValue clears the array shape and sets the
        /// code, then the value is boxed into m_objValue. A boxed short is never null, so the check
        /// below always passes and m_tCSType becomes Int16.
        /// </summary>
        public override void InitWithInt( short nValue, int bIsRef )
        {
            ResetValue( DataType.PBTYPE_INT, bIsRef );

            m_objValue = nValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            // KeepAlive keeps this instance reachable up to this point, so it cannot be collected
            // while the initializer is still running.
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Succeeds after InitWithInt, or after SetValue stored an Int16, which GetPBType maps to
        /// PBTYPE_INT. The unboxing cast needs m_objValue to be exactly a boxed short. On a
        /// type-code mismatch, *nValue is left untouched and FALSE is returned.
        /// </summary>
        public override unsafe int GetInt( short* nValue )
        {
            int     bResult = Constants.FALSE;

            // The code comparison is the only test here; the stored runtime type is not checked
            // again.
            if ( DataType.PBTYPE_INT == this.m_nPBType )
            {
                *nValue = ( short )m_objValue;
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// One-dimensional initializers pass ARRAY_DIMENSIONAL_1 with zero rows and columns. The
        /// array reference itself is stored, not a copy, so later changes the caller makes to the
        /// array show through GetValue. If arrayValue is null, m_tCSType keeps the type recorded by
        /// an earlier call.
        /// </summary>
        public override void InitWithIntOneDimensionalArray( short[] arrayValue, int bIsRef )
        {
            ResetArray( DataType.PBTYPE_INT, bIsRef, DataType.ARRAY_DIMENSIONAL_1, 0, 0 );

            m_objValue = arrayValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Tests only the type code, not null. A null stored array therefore comes back as null
        /// with TRUE, unlike the getters further down that also test m_objValue.
        /// </summary>
        public override int GetIntOneDimensionalArray( ref Int16 [] arrayValue )
        {
			int			bResult = Constants.FALSE;

            if ((DataType.PBTYPE_INT == this.m_nPBType))
            {
				// The cast hands back the same array object that was stored; no elements are
				// copied.
				arrayValue = (Int16[])( m_objValue );
				bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// lRows and lCols are stored as given and reported later by GetArrayRows and GetArrayCols;
        /// they are not compared with arrayValue.GetLength(0) or GetLength(1). Example: new
        /// short[3,4] passed with 3 and 4 makes GetArrayRows return 3, GetArrayCols 4 and
        /// GetArrayCount 12.
        /// </summary>
        public override void InitWithIntTwoDimensionalArray( short[,] arrayValue, UInt32 lRows, UInt32 lCols, int bIsRef )
        {
            ResetArray( DataType.PBTYPE_INT, bIsRef, DataType.ARRAY_DIMENSIONAL_2, lRows, lCols );
            m_objValue = arrayValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// On success, the stored row and column counts are written through the pointers before the
        /// array is handed back. On a code mismatch, neither pointer is written.
        /// </summary>
        public override unsafe int GetIntTwoDimensionalArray( ref Int16 [,] arrayValue, UInt32* lRows, UInt32* lCols )
        {
            int		bResult = Constants.FALSE;

            if ((DataType.PBTYPE_INT == this.m_nPBType))
            {
                *lRows = ( uint )GetArrayRows();
                *lCols = ( uint )GetArrayCols();
                // The cast is to the rank-2 type; the shape recorded at init time is reported
                // separately through lRows and lCols.
                arrayValue = ( Int16[,] )( m_objValue );
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// Boxes the ushort, so m_tCSType becomes UInt16. A later GetPBType maps UInt16 back to the
        /// same PBTYPE_UINT.
        /// </summary>
        public override void InitWithUInt( ushort unValue, int bIsRef )
        {
            ResetValue( DataType.PBTYPE_UINT, bIsRef );

            m_objValue = unValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Unboxing to ushort needs m_objValue to hold a UInt16. Otherwise this behaves like
        /// GetInt.
        /// </summary>
        public override unsafe int GetUInt( ushort* unValue )
        {
            int bResult = Constants.FALSE;

            if ( DataType.PBTYPE_UINT == this.m_nPBType )
            {
                *unValue = (ushort)m_objValue;
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// The unsigned variants take short[] elements, so m_tCSType is Int16[] here and only
        /// m_nPBType tells this value apart from InitWithIntOneDimensionalArray. For the same
        /// reason GetPBTypeString reports "int-ar1" for it.
        /// </summary>
        public override void InitWithUIntOneDimensionalArray( short[] arrayValue, int bIsRef )
        {
            ResetArray( DataType.PBTYPE_UINT, bIsRef, DataType.ARRAY_DIMENSIONAL_1, 0, 0 );

            m_objValue = arrayValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }

            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Returns the stored short[] as Int16[] and, like the signed version, does not test for
        /// null.
        /// </summary>
        public override int GetUIntOneDimensionalArray( ref Int16 [] arrayValue )
        {
			int			bResult = Constants.FALSE;

            if ((DataType.PBTYPE_UINT == this.m_nPBType))
            {
				arrayValue = ( Int16[] )m_objValue;
				bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// Two-dimensional unsigned form. It is stored as short[,] under PBTYPE_UINT, with rows and
        /// columns taken from the arguments.
        /// </summary>
        public override void InitWithUIntTwoDimensionalArray( short[,] arrayValue, UInt32 lRows, UInt32 lCols, int bIsRef )
        {
            ResetArray( DataType.PBTYPE_UINT, bIsRef, DataType.ARRAY_DIMENSIONAL_2, lRows, lCols );

            m_objValue = arrayValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Same as GetIntTwoDimensionalArray, but accepts PBTYPE_UINT only. A value tagged
        /// PBTYPE_INT is refused even though the array type is identical.
        /// </summary>
        public override unsafe int GetUIntTwoDimensionalArray( ref Int16 [,] arrayValue, UInt32* lRows, UInt32* lCols )
        {
            int		bResult = Constants.FALSE;

            if ((DataType.PBTYPE_UINT == this.m_nPBType))
            {
                *lRows = ( uint )GetArrayRows();
                *lCols = ( uint )GetArrayCols();
                arrayValue = ( Int16[,] )( m_objValue );
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// Int32 values are tagged PBTYPE_DWORD. GetPBTypeString spells Int32 as "long", so this
        /// value reports "long".
        /// </summary>
        public override void InitWithLong( Int32 lValue, int bIsRef )
        {
            ResetValue( DataType.PBTYPE_DWORD , bIsRef );

            m_objValue = lValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Accepts PBTYPE_DWORD only, so a value from InitWithLongPtr, which stores the same Int32,
        /// is refused here.
        /// </summary>
        public override unsafe int GetLong( Int32* lValue )
        {
            int bResult = Constants.FALSE;

            if ( DataType.PBTYPE_DWORD  == this.m_nPBType )
            {
                *lValue = (Int32)m_objValue;
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// Int32[] under PBTYPE_DWORD. The array is kept by reference, and a null argument keeps
        /// the previously recorded type.
        /// </summary>
        public override void InitWithLongOneDimensionalArray( Int32[] arrayValue, int bIsRef )
        {
            ResetArray( DataType.PBTYPE_DWORD , bIsRef, DataType.ARRAY_DIMENSIONAL_1, 0, 0 );

            m_objValue = arrayValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Copies m_objValue into a local and tests it for null first. A null array therefore
        /// yields FALSE and leaves arrayValue as the caller passed it.
        /// </summary>
        public override int GetLongOneDimensionalArray( ref Int32 [] arrayValue )
        {
			object		anObject;
			int			bResult = Constants.FALSE;

			anObject = m_objValue;
            if ( (null!=anObject) && ( DataType.PBTYPE_DWORD  == this.m_nPBType ))
            {
                arrayValue = (Int32[])( m_objValue );
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// Rows and columns come from the arguments, not from the array, exactly as in the other
        /// two-dimensional initializers.
        /// </summary>
        public override void InitWithLongTwoDimensionalArray( Int32[,] arrayValue, UInt32 lRows, UInt32 lCols, int bIsRef )
        {
            ResetArray( DataType.PBTYPE_DWORD , bIsRef, DataType.ARRAY_DIMENSIONAL_2, lRows, lCols );

            m_objValue = arrayValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// A null value or a code mismatch returns FALSE without writing lRows, lCols or
        /// arrayValue.
        /// </summary>
        public override unsafe int GetLongTwoDimensionalArray( ref Int32 [,] arrayValue, UInt32* lRows, UInt32* lCols )
        {
            int		bResult = Constants.FALSE;
			object	anObject;

			anObject = m_objValue;
            if ( (null!=anObject) && ( DataType.PBTYPE_DWORD  == this.m_nPBType ) )
            {
                *lRows = ( uint )GetArrayRows();
                *lCols = ( uint )GetArrayCols();
                arrayValue = ( Int32[,] )( m_objValue );
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// UInt32 is tagged PBTYPE_UDWORD, and GetPBTypeString spells it "ulong".
        /// </summary>
        public override void InitWithULong( UInt32 ulValue, int bIsRef )
        {
            ResetValue( DataType.PBTYPE_UDWORD, bIsRef );

            m_objValue = ulValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Unboxing to UInt32 matches only what InitWithULong boxed, or an equivalent SetValue
        /// call.
        /// </summary>
        public override unsafe int GetULong( UInt32* ulValue )
        {
            int bResult = Constants.FALSE;

            if ( DataType.PBTYPE_UDWORD == this.m_nPBType )
            {
                *ulValue = (UInt32)m_objValue;
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// UInt32[] under PBTYPE_UDWORD with ARRAY_DIMENSIONAL_1.
        /// </summary>
        public override void InitWithULongOneDimensionalArray( UInt32[] arrayValue, int bIsRef )
        {
            ResetArray( DataType.PBTYPE_UDWORD, bIsRef, DataType.ARRAY_DIMENSIONAL_1, 0, 0 );

            m_objValue = arrayValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Unlike the Int32 version, this checks only the code, so a null stored array is returned
        /// with TRUE.
        /// </summary>
        public override int GetULongOneDimensionalArray( ref UInt32 [] arrayValue )
        {
			int			bResult = Constants.FALSE;

            if ( DataType.PBTYPE_UDWORD == this.m_nPBType )
            {
                arrayValue = ( UInt32[] )m_objValue;
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// Stores UInt32[,] with the caller's row and column counts.
        /// </summary>
        public override void InitWithULongTwoDimensionalArray( UInt32[,] arrayValue, UInt32 lRows, UInt32 lCols, int bIsRef )
        {
            ResetArray( DataType.PBTYPE_UDWORD, bIsRef, DataType.ARRAY_DIMENSIONAL_2, lRows, lCols );

            m_objValue = arrayValue;

            if (null != m_objValue)
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Returns the shape recorded at init time along with the UInt32[,] reference.
        /// </summary>
        public override unsafe int GetULongTwoDimensionalArray( ref UInt32 [,] arrayValue, UInt32* lRows, UInt32* lCols )
        {
            int		bResult = Constants.FALSE;

            if ( DataType.PBTYPE_UDWORD == this.m_nPBType )
            {
                *lRows = ( uint )GetArrayRows();
                *lCols = ( uint )GetArrayCols();
                arrayValue = ( UInt32[,] )m_objValue;
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// Int64 gives PBTYPE_LONGLONG, which GetPBType also derives for Int64 through SetValue.
        /// </summary>
        public override void InitWithLongLong( Int64 llValue, int bIsRef )
        {
            ResetValue( DataType.PBTYPE_LONGLONG, bIsRef );

            m_objValue = llValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Writes the 64-bit value through the pointer only when the code is PBTYPE_LONGLONG.
        /// </summary>
        public override unsafe int GetLongLong( Int64* llValue )
        {
            int bResult = Constants.FALSE;

            if ( DataType.PBTYPE_LONGLONG == this.m_nPBType )
            {
                *llValue = (Int64)m_objValue;
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// Int64[] under PBTYPE_LONGLONG. A null argument keeps the earlier m_tCSType.
        /// </summary>
        public override void InitWithLongLongOneDimensionalArray( Int64[] arrayValue, int bIsRef )
        {
            ResetArray( DataType.PBTYPE_LONGLONG, bIsRef, DataType.ARRAY_DIMENSIONAL_1, 0, 0 );

            m_objValue = arrayValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Tests for null as well as the code, so an empty slot yields FALSE rather than a null
        /// array.
        /// </summary>
        public override int GetLongLongOneDimensionalArray( ref Int64 [] arrayValue )
        {
			object		anObject;
			int			bResult = Constants.FALSE;

			anObject = m_objValue;
            if ( (null!=anObject) && ( DataType.PBTYPE_LONGLONG == this.m_nPBType ) )
            {
                arrayValue = (Int64[])( m_objValue );
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// Two-dimensional Int64 storage. lRows and lCols become the values GetArrayRows and
        /// GetArrayCols return.
        /// </summary>
        public override void InitWithLongLongTwoDimensionalArray( Int64[,] arrayValue, UInt32 lRows, UInt32 lCols, int bIsRef )
        {
            ResetArray( DataType.PBTYPE_LONGLONG, bIsRef, DataType.ARRAY_DIMENSIONAL_2, lRows, lCols );

            m_objValue = arrayValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }

            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Same flow as the other null-checked two-dimensional getters: test the local copy, write
        /// the shape, then hand back the array.
        /// </summary>
        public override unsafe int GetLongLongTwoDimensionalArray( ref Int64 [,] arrayValue, UInt32* lRows, UInt32* lCols )
        {
            int		bResult = Constants.FALSE;
			object	anObject;

			anObject = m_objValue;
            if ( (null!=anObject) && ( DataType.PBTYPE_LONGLONG == this.m_nPBType ) )
            {
                *lRows = ( uint )GetArrayRows();
                *lCols = ( uint )GetArrayCols();
                arrayValue = ( Int64[,] )( m_objValue );

                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// Same Int32 storage as InitWithLong, but tagged PBTYPE_LONGPTR, so GetLongPtr accepts
        /// this value and GetLong refuses it. SetValue with an Int32 would derive PBTYPE_DWORD
        /// instead, because GetPBType has no branch producing PBTYPE_LONGPTR.
        /// </summary>
        public override void InitWithLongPtr( Int32 lValue, int bIsRef )
        {
            ResetValue( DataType.PBTYPE_LONGPTR , bIsRef );

            m_objValue = lValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Reads the Int32 back only under PBTYPE_LONGPTR.
        /// </summary>
        public override unsafe int GetLongPtr( Int32* lValue )
        {
            int bResult = Constants.FALSE;

            if ( DataType.PBTYPE_LONGPTR  == this.m_nPBType )
            {
                *lValue = (Int32)m_objValue;
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// Int32[] tagged PBTYPE_LONGPTR. The only way to reach this code for an array is this
        /// initializer or its two-dimensional partner.
        /// </summary>
        public override void InitWithLongPtrOneDimensionalArray( Int32[] arrayValue, int bIsRef )
        {
            ResetArray( DataType.PBTYPE_LONGPTR , bIsRef, DataType.ARRAY_DIMENSIONAL_1, 0, 0 );

            m_objValue = arrayValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Null-checked like GetLongOneDimensionalArray, but bound to PBTYPE_LONGPTR.
        /// </summary>
        public override int GetLongPtrOneDimensionalArray( ref Int32 [] arrayValue )
        {
			object		anObject;
			int			bResult = Constants.FALSE;

			anObject = m_objValue;
            if ( (null!=anObject) && ( DataType.PBTYPE_LONGPTR  == this.m_nPBType ))
            {
                arrayValue = (Int32[])( m_objValue );
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// Int32[,] tagged PBTYPE_LONGPTR, with the caller's shape.
        /// </summary>
        public override void InitWithLongPtrTwoDimensionalArray( Int32[,] arrayValue, UInt32 lRows, UInt32 lCols, int bIsRef )
        {
            ResetArray( DataType.PBTYPE_LONGPTR , bIsRef, DataType.ARRAY_DIMENSIONAL_2, lRows, lCols );

            m_objValue = arrayValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Returns FALSE for a null value or any code other than PBTYPE_LONGPTR.
        /// </summary>
        public override unsafe int GetLongPtrTwoDimensionalArray( ref Int32 [,] arrayValue, UInt32* lRows, UInt32* lCols )
        {
            int		bResult = Constants.FALSE;
			object	anObject;

			anObject = m_objValue;
            if ( (null!=anObject) && ( DataType.PBTYPE_LONGPTR  == this.m_nPBType ))
            {
                *lRows = ( uint )GetArrayRows();
                *lCols = ( uint )GetArrayCols();
                arrayValue = ( Int32[,] )( m_objValue );
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// A single byte is tagged PBTYPE_BYTE. GetPBType agrees, because a Byte whose recorded
        /// type is not a one-dimensional array maps to PBTYPE_BYTE.
        /// </summary>
        public override void InitWithByte(byte bValue, int bIsRef)
        {
            ResetValue(DataType.PBTYPE_BYTE, bIsRef);

            m_objValue = bValue;

            if (null != m_objValue)
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Unboxes a Byte and writes it through the pointer.
        /// </summary>
        public override unsafe int GetByte(byte* bValue)
        {
            int bResult = Constants.FALSE;

            if (DataType.PBTYPE_BYTE == this.m_nPBType)
            {
                *bValue = (byte) m_objValue;
                bResult = Constants.TRUE;
            }
            return (bResult);
        }
        /// <summary>
        /// A byte[] is tagged PBTYPE_BYTE here by hand, while SetValue with the same byte[] would
        /// derive PBTYPE_BLOB. Use InitWithBlob when the blob code is wanted.
        /// </summary>
        public override void InitWithByteOneDimensionalArray( byte[] arrayValue, int bIsRef )
        {
            ResetArray( DataType.PBTYPE_BYTE, bIsRef, DataType.ARRAY_DIMENSIONAL_1, 0, 0 );
            m_objValue = arrayValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Accepts PBTYPE_BYTE only. A value created by InitWithBlob carries PBTYPE_BLOB and has to
        /// be read with GetBlob.
        /// </summary>
        public override int GetByteOneDimensionalArray( ref Byte [] arrayValue )
        {
			int			bResult = Constants.FALSE;

			if ( (DataType.PBTYPE_BYTE == m_nPBType) )
			{
				arrayValue = (Byte[])m_objValue;
				bResult = Constants.TRUE;
			}
			return( bResult );
        }
        /// <summary>
        /// byte[,] under PBTYPE_BYTE, which matches what GetPBType derives for a rank-2 byte array.
        /// </summary>
        public override void InitWithByteTwoDimensionalArray( byte[,] arrayValue, UInt32 lRows, UInt32 lCols, int bIsRef )
        {
            ResetArray( DataType.PBTYPE_BYTE, bIsRef, DataType.ARRAY_DIMENSIONAL_2, lRows, lCols );
            m_objValue = arrayValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Tests the code only, so a null stored array is returned as null with TRUE, and the
        /// recorded rows and columns are still written.
        /// </summary>
        public override unsafe int GetByteTwoDimensionalArray( ref Byte [,] arrayValue, UInt32* lRows, UInt32* lCols )
        {
			int			bResult = Constants.FALSE;

			if ( DataType.PBTYPE_BYTE  == this.m_nPBType )
			{
                *lRows = ( uint )GetArrayRows();
                *lCols = ( uint )GetArrayCols();
				arrayValue = (Byte[,])m_objValue;

				bResult = Constants.TRUE;
			}
			return( bResult );
        }
        /// <summary>
        /// MarshalAs(U1) makes the bool cross an interop boundary as a single byte.
        /// </summary>
        public override void InitWithBoolean( [MarshalAs(UnmanagedType.U1)] Boolean bValue, int bIsRef )
        {
            ResetValue(DataType.PBTYPE_BOOL, bIsRef);

            m_objValue = bValue;

            if ( null != m_objValue )
            {
            	m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Unboxes the stored Boolean into the caller's bool.
        /// </summary>
        public override unsafe int GetBoolean(Boolean* bValue)
        {
            int bResult = Constants.FALSE;

            if ( DataType.PBTYPE_BOOL  == this.m_nPBType )
            {
                *bValue = (bool)m_objValue;
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// bool[] under PBTYPE_BOOL with ARRAY_DIMENSIONAL_1.
        /// </summary>
        public override void InitWithBooleanOneDimensionalArray( bool[] arrayValue, int bIsRef )
        {
            ResetArray(DataType.PBTYPE_BOOL, bIsRef, DataType.ARRAY_DIMENSIONAL_1, 0, 0);

            m_objValue = arrayValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Null-checked: an empty slot yields FALSE.
        /// </summary>
        public override int GetBooleanOneDimensionalArray(ref Boolean [] arrayValue)
        {
			object		anObject;
			int			bResult = Constants.FALSE;

			anObject = m_objValue;
            if ( (null!=anObject) && ( DataType.PBTYPE_BOOL == this.m_nPBType ) )
            {
                arrayValue = (Boolean[])m_objValue;
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// bool[,] with the caller's row and column counts.
        /// </summary>
        public override void InitWithBooleanTwoDimensionalArray( bool[,] arrayValue, UInt32 lRows, UInt32 lCols, int bIsRef )
        {
            ResetArray(DataType.PBTYPE_BOOL, bIsRef, DataType.ARRAY_DIMENSIONAL_2, lRows, lCols);

            m_objValue = arrayValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Writes the shape and returns the Boolean[,] only when the value is present and the code
        /// is PBTYPE_BOOL.
        /// </summary>
        public override unsafe int GetBooleanTwoDimensionalArray( ref Boolean [,] arrayValue, UInt32* lRows, UInt32* lCols )
        {
			int			bResult = Constants.FALSE;
			object		anObject;

			anObject = m_objValue;
            if ( (null!=anObject) && ( DataType.PBTYPE_BOOL  == this.m_nPBType ))
            {
                *lRows = ( uint )GetArrayRows();
                *lCols = ( uint )GetArrayCols();
                arrayValue = (Boolean[,])m_objValue;
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// MarshalAs(U2) makes the char cross an interop boundary as an unsigned 16-bit value.
        /// </summary>
        public override void InitWithChar( [MarshalAs(UnmanagedType.U2)] char cValue, int bIsRef )
        {
            ResetValue( DataType.PBTYPE_CHAR, bIsRef );

            m_objValue = cValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Unboxes the Char and writes it through the pointer.
        /// </summary>
        public override unsafe int GetChar( char* cValue )
        {
            int bResult = Constants.FALSE;

            if ( DataType.PBTYPE_CHAR == this.m_nPBType )
            {
                *cValue = (char) m_objValue;
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// char[] under PBTYPE_CHAR. GetPBTypeString reports "char-ar1" for it.
        /// </summary>
        public override void InitWithCharOneDimensionalArray( char[] arrayValue, int bIsRef )
        {
            ResetArray( DataType.PBTYPE_CHAR, bIsRef, DataType.ARRAY_DIMENSIONAL_1, 0, 0 );

            m_objValue = arrayValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Null-checked getter for the char[] stored above.
        /// </summary>
        public override int GetCharOneDimensionalArray(ref Char [] arrayValue)
        {
			object		anObject;
			int			bResult = Constants.FALSE;

			anObject = m_objValue;
            if ( (null!=anObject) && (DataType.PBTYPE_CHAR  == this.m_nPBType ))
            {
                arrayValue = ( Char[] )m_objValue;
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// char[,] with the caller's shape.
        /// </summary>
        public override void InitWithCharTwoDimensionalArray(char[,] arrayValue, UInt32 lRows, UInt32 lCols, int bIsRef)
        {
            ResetArray( DataType.PBTYPE_CHAR, bIsRef, DataType.ARRAY_DIMENSIONAL_2, lRows, lCols );

            m_objValue = arrayValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Returns the Char[,] and the recorded shape, or FALSE.
        /// </summary>
        public override unsafe int GetCharTwoDimensionalArray(ref Char [,] arrayValue, UInt32* lRows, UInt32* lCols)
        {
            int		bResult = Constants.FALSE;
			object	anObject;

			anObject = m_objValue;
            if ( (null!=anObject) && ( DataType.PBTYPE_CHAR  == this.m_nPBType ) )
            {
                *lRows = ( uint )GetArrayRows();
                *lCols = ( uint )GetArrayCols();
                arrayValue = ( Char[,] )m_objValue;
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// Unlike the boxed scalars, a string can be null. A null string leaves m_tCSType as it was
        /// recorded before, while m_nPBType is still set to PBTYPE_STRING.
        /// </summary>
        public override void InitWithString( String strValue, int bIsRef )
        {
            ResetValue( DataType.PBTYPE_STRING, bIsRef );

            m_objValue = strValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Uses Convert.ToString rather than a cast, so a null value comes back as String.Empty
        /// instead of null. GetDate, GetTime and GetDateTime cast directly and return null in that
        /// case.
        /// </summary>
        public override int GetString( ref String strValue )
        {
            int		bResult = Constants.FALSE;

            if ( DataType.PBTYPE_STRING == this.m_nPBType )
            {
            	strValue = Convert.ToString(m_objValue);
            	bResult = Constants.TRUE;
            }
            GC.KeepAlive(this);
            return(bResult);
        }
        /// <summary>
        /// string[] under PBTYPE_STRING. The date and time initializers store the same array type
        /// under different codes.
        /// </summary>
        public override void InitWithStringOneDimensionalArray( string[] arrayValue, int bIsRef )
        {
            ResetArray(DataType.PBTYPE_STRING, bIsRef, DataType.ARRAY_DIMENSIONAL_1, 0, 0 );

            m_objValue = arrayValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Null-checked getter for string[] values tagged PBTYPE_STRING only.
        /// </summary>
        public override int GetStringOneDimensionalArray(ref String [] arrayValue)
        {
			object		anObject;
			int			bResult = Constants.FALSE;

			anObject = m_objValue;
            if ( (null!=anObject) && ( DataType.PBTYPE_STRING == this.m_nPBType ) )
            {
                arrayValue = ( String[] )m_objValue;
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// string[,] with the caller's shape under PBTYPE_STRING.
        /// </summary>
        public override void InitWithStringTwoDimensionalArray(string[,] arrayValue, UInt32 lRows, UInt32 lCols, int bIsRef)
        {
            ResetArray(DataType.PBTYPE_STRING, bIsRef, DataType.ARRAY_DIMENSIONAL_2, lRows, lCols);

            m_objValue = arrayValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Returns the String[,] and the recorded shape when the value is present and tagged
        /// PBTYPE_STRING.
        /// </summary>
        public override unsafe int GetStringTwoDimensionalArray(ref String [,] arrayValue, UInt32* lRows, UInt32* lCols)
        {
            int		bResult = Constants.FALSE;
			object	anObject;

			anObject = m_objValue;
            if ( (null!=anObject) && ( DataType.PBTYPE_STRING == this.m_nPBType ))
            {
                *lRows = ( uint )GetArrayRows();
                *lCols = ( uint )GetArrayCols();
                arrayValue = ( String[,] )m_objValue;
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// float is System.Single, which maps to PBTYPE_REAL and to "real" in GetPBTypeString.
        /// </summary>
        public override void InitWithReal(float fValue, int bIsRef)
        {
            ResetValue(DataType.PBTYPE_REAL, bIsRef);

            m_objValue = fValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Unboxes the Single and writes it through the pointer.
        /// </summary>
        public override unsafe int GetReal(float* fValue)
        {
            int bResult = Constants.FALSE;

            if ( DataType.PBTYPE_REAL == this.m_nPBType )
            {
                *fValue = (float) m_objValue;
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// float[] under PBTYPE_REAL.
        /// </summary>
        public override void InitWithRealOneDimensionalArray(float[] arrayValue, int bIsRef)
        {
            ResetArray( DataType.PBTYPE_REAL, bIsRef, DataType.ARRAY_DIMENSIONAL_1, 0, 0 );

            m_objValue = arrayValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Null-checked getter for Single[].
        /// </summary>
        public override int GetRealOneDimensionalArray(ref Single [] arrayValue)
        {
			object		anObject;
			int			bResult = Constants.FALSE;

			anObject = m_objValue;
            if ( (null!=anObject) && ( DataType.PBTYPE_REAL == this.m_nPBType ))
            {
                arrayValue = ( Single[] )m_objValue;
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// float[,] with the caller's row and column counts.
        /// </summary>
        public override void InitWithRealTwoDimensionalArray(float[,] arrayValue, UInt32 lRows, UInt32 lCols, int bIsRef)
        {
            ResetArray( DataType.PBTYPE_REAL, bIsRef, DataType.ARRAY_DIMENSIONAL_2, lRows, lCols );

            m_objValue = arrayValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Returns the Single[,] and the stored shape, or FALSE.
        /// </summary>
        public override unsafe int GetRealTwoDimensionalArray(ref Single [,] arrayValue, UInt32* lRows, UInt32* lCols)
        {
            int		bResult = Constants.FALSE;
			object	anObject;

			anObject = m_objValue;
            if ( (null!=anObject) && ( DataType.PBTYPE_REAL == this.m_nPBType ))
            {
                *lRows = ( uint )GetArrayRows();
                *lCols = ( uint )GetArrayCols();
                arrayValue = ( Single[,] )m_objValue;
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// double is System.Double, which maps to PBTYPE_DOUBLE and to "double".
        /// </summary>
        public override void InitWithDouble( double dValue, int bIsRef )
        {
            ResetValue( DataType.PBTYPE_DOUBLE, bIsRef );

            m_objValue = dValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Unboxes the Double into the caller's storage.
        /// </summary>
        public override unsafe int GetDouble(double* dValue)
        {
            int bResult = Constants.FALSE;

            if ( DataType.PBTYPE_DOUBLE == this.m_nPBType )
            {
                *dValue = (double)m_objValue;
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// double[] under PBTYPE_DOUBLE.
        /// </summary>
        public override void InitWithDoubleOneDimensionalArray( double[] arrayValue, int bIsRef )
        {
            ResetArray( DataType.PBTYPE_DOUBLE, bIsRef, DataType.ARRAY_DIMENSIONAL_1, 0, 0 );

            m_objValue = arrayValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Null-checked getter for Double[].
        /// </summary>
        public override int GetDoubleOneDimensionalArray(ref Double [] arrayValue)
        {
			object		anObject;
			int			bResult = Constants.FALSE;

			anObject = m_objValue;
            if ( (null!=anObject) && ( DataType.PBTYPE_DOUBLE == this.m_nPBType ) )
            {
                arrayValue = ( Double[] )m_objValue;
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// double[,] with the caller's shape.
        /// </summary>
        public override void InitWithDoubleTwoDimensionalArray(double[,] arrayValue, UInt32 lRows, UInt32 lCols, int bIsRef)
        {
            ResetArray( DataType.PBTYPE_DOUBLE, bIsRef, DataType.ARRAY_DIMENSIONAL_2, lRows, lCols );

            m_objValue = arrayValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Returns the Double[,] and the stored shape, or FALSE.
        /// </summary>
        public override unsafe int GetDoubleTwoDimensionalArray(ref Double [,] arrayValue, UInt32* lRows, UInt32* lCols)
        {
            int		bResult = Constants.FALSE;
			object	anObject;

			anObject = m_objValue;
            if ( (null!=anObject) && ( DataType.PBTYPE_DOUBLE == this.m_nPBType ) )
            {
                *lRows = ( uint )GetArrayRows();
                *lCols = ( uint )GetArrayCols();
                arrayValue = ( Double[,] )m_objValue;
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// decimal is boxed as System.Decimal and tagged PBTYPE_DECIMAL.
        /// </summary>
        public override void InitWithDecimal( decimal dValue, int bIsRef )
        {
            ResetValue( DataType.PBTYPE_DECIMAL, bIsRef );

            m_objValue = dValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Writes the whole decimal through the pointer when the code is PBTYPE_DECIMAL.
        /// </summary>
        public override unsafe int GetDecimal( decimal* dValue )
        {
            int bResult = Constants.FALSE;

            if ( DataType.PBTYPE_DECIMAL == this.m_nPBType )
            {
                *dValue = (decimal)m_objValue;
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// decimal[] under PBTYPE_DECIMAL.
        /// </summary>
        public override void InitWithDecimalOneDimensionalArray(decimal[] arrayValue, int bIsRef)
        {
            ResetArray( DataType.PBTYPE_DECIMAL, bIsRef, DataType.ARRAY_DIMENSIONAL_1, 0, 0 );

            m_objValue = arrayValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Null-checked getter for decimal[].
        /// </summary>
        public override int GetDecimalOneDimensionalArray(ref decimal [] arrayValue)
        {
			object		anObject;
			int			bResult = Constants.FALSE;

			anObject = m_objValue;
            if ( (null!=anObject) && ( DataType.PBTYPE_DECIMAL == this.m_nPBType ) )
            {
                arrayValue = ( decimal[] )m_objValue;
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// decimal[,] with the caller's shape.
        /// </summary>
        public override void InitWithDecimalTwoDimensionalArray(decimal[,] arrayValue, UInt32 lRows, UInt32 lCols, int bIsRef)
        {
            ResetArray( DataType.PBTYPE_DECIMAL, bIsRef, DataType.ARRAY_DIMENSIONAL_2, lRows, lCols );

            m_objValue = arrayValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Returns the decimal[,] and the stored shape, or FALSE.
        /// </summary>
        public override unsafe int GetDecimalTwoDimensionalArray(ref decimal [,] arrayValue, UInt32* lRows, UInt32* lCols)
        {
            int		bResult = Constants.FALSE;
			object	anObject;

			anObject = m_objValue;
            if ( (null!=anObject) && ( DataType.PBTYPE_DECIMAL == this.m_nPBType ) )
            {
                *lRows = ( uint )GetArrayRows();
                *lCols = ( uint )GetArrayCols();
                arrayValue = ( decimal[,] )m_objValue;
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// Dates are carried as strings and are neither parsed nor checked here. m_nPBType is
        /// PBTYPE_DATE, but m_tCSType becomes String, so GetPBType would report PBTYPE_STRING and
        /// GetPBTypeString "string" for this value. Only m_nPBType marks it as a date.
        /// </summary>
        public override void InitWithDate(string strDate, int bIsRef)
        {
            ResetValue(DataType.PBTYPE_DATE, bIsRef);

            m_objValue = strDate;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Direct cast to String, so a null stored date comes back as null.
        /// </summary>
        public override int GetDate(ref String strDate)
        {
            int		bResult = Constants.FALSE;

            if ( DataType.PBTYPE_DATE == this.m_nPBType )
            {
                strDate = (String)m_objValue;
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// string[] under PBTYPE_DATE. GetPBTypeString still reports "string-ar1", because it reads
        /// the recorded type.
        /// </summary>
        public override void InitWithDateOneDimensionalArray( string[] arrayValue, int bIsRef )
        {
            ResetArray(DataType.PBTYPE_DATE, bIsRef, DataType.ARRAY_DIMENSIONAL_1, 0, 0 );

            m_objValue = arrayValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Null-checked getter. It accepts only values tagged PBTYPE_DATE, not plain string arrays.
        /// </summary>
        public override int GetDateOneDimensionalArray(ref String [] arrayValue)
        {
			object		anObject;
			int			bResult = Constants.FALSE;

			anObject = m_objValue;
            if ( (null!=anObject) && ( DataType.PBTYPE_DATE == this.m_nPBType ) )
            {
                arrayValue = ( String[] )m_objValue;
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// string[,] under PBTYPE_DATE with the caller's shape.
        /// </summary>
        public override void InitWithDateTwoDimensionalArray(string[,] arrayValue, UInt32 lRows, UInt32 lCols, int bIsRef)
        {
            ResetArray(DataType.PBTYPE_DATE, bIsRef, DataType.ARRAY_DIMENSIONAL_2, lRows, lCols);

            m_objValue = arrayValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Returns the date strings and the stored shape, or FALSE.
        /// </summary>
        public override unsafe int GetDateTwoDimensionalArray(ref String [,] arrayValue, UInt32* lRows, UInt32* lCols)
        {
            int		bResult = Constants.FALSE;
			object	anObject;

			anObject = m_objValue;
            if ( (null!=anObject) && ( DataType.PBTYPE_DATE == this.m_nPBType ) )
            {
                *lRows = ( uint )GetArrayRows();
                *lCols = ( uint )GetArrayCols();
                arrayValue = ( String[,] )m_objValue;
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// Times follow the same string scheme as dates, under PBTYPE_TIME.
        /// </summary>
        public override void InitWithTime(string strTime, int bIsRef)
        {
            ResetValue(DataType.PBTYPE_TIME, bIsRef);

            m_objValue = strTime;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Direct cast, so a null stored time returns null.
        /// </summary>
        public override int GetTime(ref String strTime)
        {
            int		bResult = Constants.FALSE;

            if ( DataType.PBTYPE_TIME == this.m_nPBType )
            {
                strTime = (String)m_objValue;
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// string[] under PBTYPE_TIME.
        /// </summary>
        public override void InitWithTimeOneDimensionalArray( string[] arrayValue, int bIsRef )
        {
            ResetArray(DataType.PBTYPE_TIME, bIsRef, DataType.ARRAY_DIMENSIONAL_1, 0, 0 );

            m_objValue = arrayValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Null-checked getter bound to PBTYPE_TIME.
        /// </summary>
        public override int GetTimeOneDimensionalArray(ref String [] arrayValue)
        {
			object		anObject;
			int			bResult = Constants.FALSE;

			anObject = m_objValue;
            if ( (null!=anObject) && ( DataType.PBTYPE_TIME == this.m_nPBType )  )
            {
                arrayValue = ( String[] )m_objValue;
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// string[,] under PBTYPE_TIME with the caller's shape.
        /// </summary>
        public override void InitWithTimeTwoDimensionalArray(string[,] arrayValue, UInt32 lRows, UInt32 lCols, int bIsRef)
        {
            ResetArray(DataType.PBTYPE_TIME, bIsRef, DataType.ARRAY_DIMENSIONAL_2, lRows, lCols);

            m_objValue = arrayValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Returns the time strings and the stored shape, or FALSE.
        /// </summary>
        public override unsafe int GetTimeTwoDimensionalArray(ref String [,] arrayValue, UInt32* lRows, UInt32* lCols)
        {
            int		bResult = Constants.FALSE;
			object	anObject;

			anObject = m_objValue;
            if ( (null!=anObject) && ( DataType.PBTYPE_TIME == this.m_nPBType ))
            {
                *lRows = ( uint )GetArrayRows();
                *lCols = ( uint )GetArrayCols();
                arrayValue = ( String[,] )m_objValue;
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// Stores a string under PBTYPE_DATETIME. Through SetValue, the same code comes only from a
        /// real System.DateTime, which GetPBType maps by name.
        /// </summary>
        public override void InitWithDateTime(string strDateTime, int bIsRef)
        {
            ResetValue(DataType.PBTYPE_DATETIME, bIsRef);

            m_objValue = strDateTime;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Direct cast to String. If SetValue had stored an actual DateTime under this code, this
        /// cast would not accept it.
        /// </summary>
        public override int GetDateTime(ref String strDateTime)
        {
            int	bResult = Constants.FALSE;

            if ( DataType.PBTYPE_DATETIME == this.m_nPBType )
            {
                strDateTime = (String)m_objValue;
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// string[] under PBTYPE_DATETIME.
        /// </summary>
        public override void InitWithDateTimeOneDimensionalArray( string[] arrayValue, int bIsRef )
        {
            ResetArray( DataType.PBTYPE_DATETIME, bIsRef, DataType.ARRAY_DIMENSIONAL_1, 0, 0 );

            m_objValue = arrayValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Null-checked getter bound to PBTYPE_DATETIME.
        /// </summary>
        public override int GetDateTimeOneDimensionalArray(ref String [] arrayValue)
        {
			object		anObject;
			int			bResult = Constants.FALSE;

			anObject = m_objValue;
            if ( (null!=anObject) && ( DataType.PBTYPE_DATETIME == this.m_nPBType ) )
            {
                arrayValue = ( String[] )m_objValue;
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// string[,] under PBTYPE_DATETIME with the caller's shape.
        /// </summary>
        public override void InitWithDateTimeTwoDimensionalArray(string[,] arrayValue, UInt32 lRows, UInt32 lCols, int bIsRef)
        {
            ResetArray(DataType.PBTYPE_DATETIME, bIsRef, DataType.ARRAY_DIMENSIONAL_2, lRows, lCols);

            m_objValue = arrayValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Returns the date-time strings and the stored shape, or FALSE.
        /// </summary>
        public override unsafe int GetDateTimeTwoDimensionalArray(ref String [,] arrayValue, UInt32* lRows, UInt32* lCols)
        {
            int		bResult = Constants.FALSE;
			object	anObject;

			anObject = m_objValue;
            if ( (null!=anObject) && ( DataType.PBTYPE_DATETIME == this.m_nPBType ) )
            {
                *lRows = ( uint )GetArrayRows();
                *lCols = ( uint )GetArrayCols();
                arrayValue = ( String[,] )m_objValue;
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        /// <summary>
        /// A blob is a one-dimensional byte array tagged PBTYPE_BLOB. This matches what GetPBType
        /// derives for a byte[] stored through SetValue.
        /// </summary>
        public override void InitWithBlob( byte[] arrayValue, int bIsRef )
        {
            ResetArray( DataType.PBTYPE_BLOB, bIsRef, DataType.ARRAY_DIMENSIONAL_1, 0, 0 );

            m_objValue = arrayValue;

            if ( null != m_objValue )
            {
                m_tCSType = m_objValue.GetType();
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Null-checked, and accepts PBTYPE_BLOB only. A byte[] from
        /// InitWithByteOneDimensionalArray has to be read with GetByteOneDimensionalArray instead.
        /// </summary>
        public override int GetBlob(ref Byte [] arrayValue)
        {
			object		anObject;
            int			bResult = Constants.FALSE;

			anObject = m_objValue;
            if ( (null!=anObject) && (DataType.PBTYPE_BLOB == this.m_nPBType ) )
            {
                arrayValue = ( Byte[] )m_objValue;
                bResult = Constants.TRUE;
            }
            return( bResult );
        }
        public override void InitWithBlobTwoDimensionalArray( byte[,] arrayValue, UInt32 lRows, UInt32 lCols, int bIsRef )
        {

        }
        /// <summary>
        /// Returns FALSE whatever the state, and writes none of arrayValue, lRows or lCols.
        /// </summary>
        public override unsafe int GetBlobTwoDimensionalArray( ref Byte [,] arrayValue, UInt32* lRows, UInt32* lCols )
        {
            return( Constants.FALSE );
        }
        /// <summary>
        /// Generic path. It stores any object and, when the object is non-null, lets SetCSType
        /// record its type and recompute m_nPBType. The by-reference flag, array dimension, rows
        /// and columns are left as they were, and a null value keeps the previous type and code.
        /// Example: new int[5] records Int32[], whose element type Int32 gives PBTYPE_DWORD, so
        /// GetLongOneDimensionalArray then accepts it.
        /// </summary>
        public override void SetValue( Object objValue )
        {
            m_objValue = objValue;

            if ( ( null != objValue ) && ( null != m_objValue ) )
            {
                SetCSType(m_objValue.GetType());
            }
            GC.KeepAlive(this);
            return;
        }
        /// <summary>
        /// Returns the stored reference itself, with no type check, whatever m_nPBType says.
        /// </summary>
        public override Object GetValue()
        {
            return( m_objValue );
        }
        /// <summary>
        /// Maps the innermost element type of m_tCSType to a type code by comparing Type.Name,
        /// without looking at m_objValue. Returns PBTYPE_NULL when no type is recorded, or when the
        /// element is a value type with no branch below, such as an enum.
        /// </summary>
        public override int GetPBType()
        {
            int nResult = DataType.PBTYPE_NULL;

            System.Type aType;
			string anInfo;
            
            // GetElementType strips array levels and unwraps one generic argument, so int, int[,]
            // and List<int> all arrive here as "Int32".
            aType = this.GetElementType();
            
            if ( null != aType )
            {
                anInfo = aType.Name;
                if ( anInfo.Equals( "DateTime" ) )
                {
                    nResult = DataType.PBTYPE_DATETIME;
                }
                else if ( anInfo.Equals( "Byte" ) )
                {
                    // Byte alone is split by shape. A byte or a byte[,] gives PBTYPE_BYTE, while a
                    // byte[], or a byte[][] whose outer rank is 1, gives PBTYPE_BLOB.
                    nResult = ( 0 == IsOneDimensionalArray() ) ? DataType.PBTYPE_BYTE : DataType.PBTYPE_BLOB;
                }
                else if ( anInfo.Equals("Char") )
                {
                    nResult = DataType.PBTYPE_CHAR;
                }
                else if ( anInfo.Equals( "Int16" ) )
                {
                    nResult = DataType.PBTYPE_INT;
                }
                else if ( anInfo.Equals( "UInt16" ) )
                {
                    nResult = DataType.PBTYPE_UINT;
                }
                else if ( anInfo.Equals( "Int32" ) )
                {
                    nResult = DataType.PBTYPE_DWORD;
                }
                else if ( anInfo.Equals( "UInt32" ) )
                {
                    nResult = DataType.PBTYPE_UDWORD;
                }
                else if ( anInfo.Equals( "Int64" ) )
                {
                    nResult = DataType.PBTYPE_LONGLONG;
                }
                else if ( anInfo.Equals( "UInt64" ) )
                {
                    // UInt64 shares PBTYPE_LONGLONG with Int64; no separate unsigned 64-bit code
                    // is produced here.
                    nResult = DataType.PBTYPE_LONGLONG;
                }
                else if ( anInfo.Equals( "Single" ) )
                {
                    nResult = DataType.PBTYPE_REAL;
                }
                else if ( anInfo.Equals( "Double" ) )
                {
                    nResult = DataType.PBTYPE_DOUBLE;
                }
                else if ( anInfo.Equals( "Decimal" ) )
                {
                    nResult = DataType.PBTYPE_DECIMAL;
                }
                else if ( anInfo.Equals( "String" ) )
                {
                    nResult = DataType.PBTYPE_STRING;
                }
                else if ( anInfo.Equals( "Boolean" ) )
                {
                    nResult = DataType.PBTYPE_BOOL;
                }
				else if ( (aType.IsClass) || (aType.IsInterface) )	// 如果是class，也传送该object
				{
					// String is tested before this branch, so although String is a class it maps
					// to PBTYPE_STRING and not PBTYPE_OBJECT.
					nResult = DataType.PBTYPE_OBJECT;	
				}
            }

			GC.KeepAlive(this);

			return(nResult);
        }

		// 返回C#数据类型对应的 pb 数据类型
		public override string GetPBTypeString()
		{
			// Unlike GetPBType, this matches the full Type.Name of m_tCSType, so the array rank
			// shows in the suffix: int[] gives "long-ar1" and int[,] gives "long-ar2". Any name
			// without a branch yields the empty string, including generic names that carry a
			// backtick, such as List`1.
			string strResult = "";

			if ( m_tCSType != null )
			{
				string anInfo = m_tCSType.Name;
		        if ( anInfo.Equals( "DateTime" ) )
		        {
                    strResult = "datetime";
		        }
		        else if ( anInfo.Equals( "Byte" ) )
		        {
                    strResult = "byte";
		        }
		        else if ( anInfo.Equals("Char") )
		        {
                    strResult = "char";
		        }
		        else if ( anInfo.Equals( "Int16" ) )
		        {
                    strResult = "int";
		        }
		        else if ( anInfo.Equals( "UInt16" ) )
		        {
                    strResult = "uint";
		        }
		        else if ( anInfo.Equals( "Int32" ) )
		        {
                    strResult = "long";
		        }
		        else if ( anInfo.Equals( "UInt32" ) )
		        {
                    strResult = "ulong";
		        }
		        else if ( anInfo.Equals( "Int64" ) )
		        {
                    strResult = "longlong";
		        }
		        else if ( anInfo.Equals( "UInt64" ) )
		        {
                    strResult = "ulonglong";
		        }
		        else if ( anInfo.Equals( "Single" ) )
		        {
                    strResult = "real";
		        }
		        else if ( anInfo.Equals( "Double" ) )
		        {
                    strResult = "double";
		        }
		        else if ( anInfo.Equals( "Decimal" ) )
		        {
                    strResult = "decimal";
		        }
		        else if ( anInfo.Equals( "String" ) )
		        {
                    strResult = "string";
		        }
		        else if ( anInfo.Equals( "Boolean" ) )
		        {
                    strResult = "boolean";
		        }
                else if ( anInfo.Equals("DateTime[]") )
                {
                    strResult = "datetime-ar1";
                }
                else if ( anInfo.Equals("Byte[]") )
                {
                    // Byte[] gives "byte-ar1" here, even though GetPBType reports PBTYPE_BLOB for
                    // the same type. "blob-ar1" is used only for the name Byte[][].
                    strResult = "byte-ar1";
                }
                else if ( anInfo.Equals("Char[]") )
                {
                    strResult = "char-ar1";
                }
                else if ( anInfo.Equals("Int16[]") )
                {
                    strResult = "int-ar1";
                }
                else if ( anInfo.Equals("UInt16[]") )
                {
                    strResult = "uint-ar1";
                }
                else if ( anInfo.Equals("Int32[]") )
                {
                    strResult = "long-ar1";
                }
                else if ( anInfo.Equals("UInt32[]") )
                {
                    strResult = "ulong-ar1";
                }
                else if ( anInfo.Equals("Int64[]") )
                {
                    strResult = "longlong-ar1";
                }
                else if ( anInfo.Equals("UInt64[]") )
                {
                    strResult = "ulonglong-ar1";
                }
                else if ( anInfo.Equals("Single[]") )
                {
                    strResult = "real-ar1";
                }
                else if ( anInfo.Equals("Double[]") )
                {
                    strResult = "double-ar1";
                }
                else if ( anInfo.Equals("Decimal[]") )
                {
                    strResult = "decimal-ar1";
                }
                else if ( anInfo.Equals("String[]") )
                {
                    strResult = "string-ar1";
                }
                else if ( anInfo.Equals("Boolean[]") )
                {
                    strResult = "boolean-ar1";
                }
                else if ( anInfo.Equals("Byte[][]") )
                {
                    strResult = "blob-ar1";
                }
                else if ( anInfo.Equals("DateTime[,]") )
                {
                    strResult = "datetime-ar2";
                }
                else if ( anInfo.Equals("Byte[,]") )
                {
                    strResult = "byte-ar2";
                }
                else if ( anInfo.Equals("Char[,]") )
                {
                    strResult = "char-ar2";
                }
                else if ( anInfo.Equals("Int16[,]") )
                {
                    strResult = "int-ar2";
                }
                else if ( anInfo.Equals("UInt16[,]") )
                {
                    strResult = "uint-ar2";
                }
                else if ( anInfo.Equals("Int32[,]") )
                {
                    strResult = "long-ar2";
                }
                else if ( anInfo.Equals("UInt32[,]") )
                {
                    strResult = "ulong-ar2";
                }
                else if ( anInfo.Equals("Int64[,]") )
                {
                    strResult = "longlong-ar2";
                }
                else if ( anInfo.Equals("UInt64[,]") )
                {
                    strResult = "ulonglong-ar2";
                }
                else if ( anInfo.Equals("Single[,]") )
                {
                    strResult = "real-ar2";
                }
                else if ( anInfo.Equals("Double[,]") )
                {
                    strResult = "double-ar2";
                }
                else if ( anInfo.Equals("Decimal[,]") )
                {
                    strResult = "decimal-ar2";
                }
                else if ( anInfo.Equals("String[,]") )
                {
                    strResult = "string-ar2";
                }
                else if ( anInfo.Equals("Boolean[,]") )
                {
                    strResult = "boolean-ar2";
                }
                else if ( anInfo.Equals("Byte[][,]") )
                {
                    strResult = "blob-ar2";
                }
			}

            // The default empty string is also what comes back when m_tCSType is null.
            return( strResult );
		}

        /// <summary>
        /// Returns the flag as stored, with no normalisation to TRUE or FALSE.
        /// </summary>
        public override int IsRef()
        {
            return( m_bIsRef );
        }
        /// <summary>
        /// Changes only the by-reference flag; the value, type and shape stay.
        /// </summary>
        public override void SetRef(int bIsRef)
        {
            m_bIsRef = bIsRef;

            return;
        }
        /// <summary>
        /// Answers from m_objValue alone, so a wrapper whose type and code are still set can still
        /// report TRUE.
        /// </summary>
        public override int IsNull()
        {
            return ( ( null == m_objValue ) ? Constants.TRUE : Constants.FALSE );
        }
        /// <summary>
        /// Clears only the value. m_tCSType, m_nPBType and the array shape stay, so type queries
        /// keep describing the previous value and the type test in the getters still passes.
        /// </summary>
        public override void SetNull()
        {
            m_objValue = null;
            return;
        }
        /// <summary>
        /// The type has to be assigned before GetPBType runs, because GetPBType reads m_tCSType
        /// through GetElementType. In the reverse order, the code would be derived from the old
        /// type.
        /// </summary>
        public override void SetCSType(System.Type tType)
        {
            m_tCSType = tType;
            m_nPBType = GetPBType();
            return;
        }
        /// <summary>
        /// Returns the recorded type, which can be left over from an earlier value after SetNull or
        /// a null initializer argument.
        /// </summary>
        public override System.Type GetCSType()
        {
            return( m_tCSType );
        }

        /// <summary>
        /// Answers from the recorded type, not from m_bIsArray or m_objValue, so after SetNull it
        /// still reports the earlier value's shape.
        /// </summary>
        public override int IsArray()
        {
            int bResult = Constants.FALSE;
            System.Type aType = m_tCSType;

            if ( null != aType )
            {
                bResult = aType.IsArray ? Constants.TRUE : Constants.FALSE;
                GC.KeepAlive(this);
                return( bResult );
            }
            GC.KeepAlive(this);
            return( Constants.FALSE );
        }

        /// <summary>
        /// Reads the live value. System.Array.Length counts every element across all dimensions, so
        /// a 3x4 array gives 12; a null or non-array value gives 0.
        /// </summary>
        public override int GetArrayCount()
        {
        	object	aObject;
        	int		nResult = 0;
			aObject = m_objValue;
			if ( (null!=aObject) && (aObject.GetType().IsArray) )
			{
            	nResult = ((System.Array)m_objValue).Length;
			}
			return(nResult);
        }
        /// <summary>
        /// Returns what the last initializer stored. SetValue does not update it, so
        /// IsOneDimensionalArray and IsTwoDimensionalArray reflect the recorded type more closely.
        /// </summary>
        public override int GetArrayDimensional()
        {
            return( m_nArrayDimensional );
        }
        /// <summary>
        /// The rank comes from the recorded type. A jagged byte[][] has outer rank 1 and counts as
        /// one-dimensional.
        /// </summary>
        public override int IsOneDimensionalArray()
        {
			if ( (m_tCSType != null) && m_tCSType.IsArray && m_tCSType.GetArrayRank()==1 )
			{
				return(Constants.TRUE);
			} 

			return(Constants.FALSE);	
        }

        /// <summary>
        /// Rank 2 only. An array of rank 3 or more makes both this method and IsOneDimensionalArray
        /// return FALSE.
        /// </summary>
        public override int IsTwoDimensionalArray()
        {			
			if ( (m_tCSType != null) && m_tCSType.IsArray && m_tCSType.GetArrayRank()==2 )
			{
				return(Constants.TRUE);
			} 

			return(Constants.FALSE);	
        }
        /// <summary>
        /// Nonzero only after a two-dimensional initializer; the counts are not derived from the
        /// stored array.
        /// </summary>
        public override UInt32 GetArrayRows()
        {
            return( m_lRows );
        }
        /// <summary>
        /// Column counterpart of GetArrayRows, with the same source and rules.
        /// </summary>
        public override UInt32 GetArrayCols()
        {
            return( m_lCols );
        }
        /// <summary>
        /// Detects arrays of arrays by searching the type name. For example, Byte[][] gives TRUE,
        /// while Int32[] and Int32[,] give FALSE.
        /// </summary>
        public override int IsArrayArray()
        {
            // When no type has been recorded yet, the empty name makes this return FALSE.
            string anInfo = ( null != m_tCSType ) ? m_tCSType.Name : "";

            return( ( (anInfo.IndexOf("[][]",0) >= 0) || (anInfo.IndexOf("[][,]",0) >= 0) ) ? Constants.TRUE : Constants.FALSE );
        }
    
		/// <summary>
		/// Prepares the descriptors for a scalar: ARRAY_DIMENSIONAL_0, zero rows and columns, and
		/// m_bIsArray FALSE. It leaves m_objValue and m_tCSType alone, so callers assign them next.
		/// </summary>
		private void ResetValue( int nDataType, int bIsRef )
        {
            m_nPBType = nDataType;
            m_bIsRef = bIsRef;
            m_nArrayDimensional = DataType.ARRAY_DIMENSIONAL_0;
            m_lRows = 0;
            m_lCols = 0;
            m_bIsArray = Constants.FALSE;
        
            return;
        }

		/// <summary>
		/// Array counterpart of ResetValue. It records the caller's dimension and shape verbatim
		/// and marks the value as an array, again without touching m_objValue or m_tCSType.
		/// </summary>
		private void ResetArray( int nDataType, int bIsRef, int nArrayDimensional, uint lRows, uint lCols )
		{
			m_nPBType = nDataType;
			m_bIsRef = bIsRef;
			m_nArrayDimensional = nArrayDimensional;
			m_lRows = lRows;
			m_lCols = lCols;
			m_bIsArray = Constants.TRUE;
		
			return;
		}
        
		/// <summary>
		/// Follows HasElementType until it reaches a type with no element type, so int[] and
		/// int[][,] both end at Int32. A generic result is then replaced by its first type
		/// argument. Returns null when no type has been recorded.
		/// </summary>
		private System.Type GetElementType()
		{
			System.Type tResult = m_tCSType;
		    if ( tResult != null )
		    {
		        while ( tResult.HasElementType )
		        {
			        tResult = tResult.GetElementType();
		        }

			    // Only one level is unwrapped, and only the first argument is used.
			    // Dictionary<string,int> yields String, while List<List<int>> yields List<int>,
			    // which GetPBType then treats as a class and maps to PBTYPE_OBJECT.
			    if ( tResult.IsGenericType )
			    {
			    	tResult=tResult.GetGenericArguments()[0];
			    }
		    }
			GC.KeepAlive(this);
			return( tResult );
		}
	}
}
