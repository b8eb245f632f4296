/*
 * Lets native callers read and write single elements of one- and two-dimensional array properties
 * on a wrapped .NET object. Callers pass property names as null-terminated UTF-16 strings, indices
 * counted from 1, and values as IPBValue pointers. Each public get or set shifts the indices to
 * 0-based, finds the property among those cached at construction, checks for a public accessor,
 * reads the array through the property getter and then dispatches on the number of indices.
 * Element access matches the array's exact runtime type against a fixed list of nullable and plain
 * primitive, decimal, string and DateTime arrays, and values cross the boundary through CCSValue
 * conversions. Results are EnumDotNetErrorCode values cast to int. The IPBValue produced by a get
 * is held in one field until the next get or Release frees it.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using DotNetNS;

namespace DotNetInvokerNS
{
    /// <summary>
    /// Wraps one object instance and holds at most one outstanding returned value, so each get
    /// makes the pointer returned by the previous get unusable.
    /// </summary>
    public class CArrayProperty
    {
        /// <summary>
        /// Target instance whose properties are read; when it is null, every get and set returns
        /// DNR_INVALIDINSTANCEHANDLE.
        /// </summary>
        private object m_clsClass = null;
        /// <summary>
        /// Public properties of the target's runtime type, captured once in the constructor; stays
        /// null when the target is null, which is the second condition the get and set paths test.
        /// </summary>
        private PropertyInfo[] m_allProperties = null;
        /// <summary>
        /// Native value last handed out by a get; freed and replaced on the next get, and freed and
        /// cleared by Release.
        /// </summary>
        private unsafe IPBValue* m_pPBValue = null;
        
        public unsafe CArrayProperty( object objClass )
        {
            m_clsClass = objClass;
            if( null != objClass )
            {
                Type type = objClass.GetType();
                // GetProperties with no flags returns only public properties, so non-public ones
                // can never be found by name later.
                m_allProperties = type.GetProperties();
            }
            // Starts empty, so the Release call inside the first get passes null to IPBValue.Free.
            m_pPBValue = null;
        }
        
        /// <summary>
        /// Indices arrive 1-based and are shifted to 0-based, so nIndex 1 addresses element 0,
        /// while nIndex 0 becomes -1 and makes the array store throw, which nothing in this class
        /// catches.
        /// </summary>
        public unsafe int SetOneDimensionalArrayProperty( char* lpPropertyName,
                                                int nIndex,
                                                IPBValue* pValue )
        {
            int[] arrIndex = new int[1];
            
            arrIndex[0] = nIndex - 1;
            
            return SetArrayProperty( lpPropertyName, arrIndex, pValue );
        }
        
        /// <summary>
        /// Same 1-based convention as the setter; on success ppReturnValue receives a pointer that
        /// stays owned by this object, not by the caller.
        /// </summary>
        public unsafe int GetOneDimensionalArrayProperty( char* lpPropertyName,
                                            int nIndex,
                                            IPBValue** ppReturnValue )
        {
            int[] arrIndex = new int[1];
            
            arrIndex[0] = nIndex - 1;
            
            return GetArrayProperty( lpPropertyName, arrIndex, ppReturnValue );
        }
        
        /// <summary>
        /// Example: nFirstIndex 2 and nSecondIndex 3 become the 0-based pair [1, 2], the second row
        /// and third column of a rank-2 array.
        /// </summary>
        public unsafe int SetTwoDimensionalArrayProperty( char* lpPropertyName,
                                                int nFirstIndex,
                                                int nSecondIndex,
                                                IPBValue* pValue )
        {
            // The index count of two is what later routes this call to the rank-2 element helpers.
            int[] arrIndex = new int[2];
            
            arrIndex[0] = nFirstIndex - 1;
            arrIndex[1] = nSecondIndex - 1;
            
            return SetArrayProperty( lpPropertyName, arrIndex, pValue );
        }
        
        /// <summary>
        /// Mirrors SetTwoDimensionalArrayProperty; the returned pointer has the same ownership as
        /// in GetOneDimensionalArrayProperty.
        /// </summary>
        public unsafe int GetTwoDimensionalArrayProperty( char* lpPropertyName,
                                            int nFirstIndex,
                                            int nSecondIndex,
                                            IPBValue** ppReturnValue )
        {
            int[] arrIndex = new int[2];
            
            arrIndex[0] = nFirstIndex - 1;
            arrIndex[1] = nSecondIndex - 1;
            
            return GetArrayProperty( lpPropertyName, arrIndex, ppReturnValue );
        }
        
        /// <summary>
        /// Checks run in a fixed order, and the first failure decides the error code: unknown name,
        /// missing or non-public setter, null array from the getter, failed value conversion, then
        /// an unsupported array type or failed store.
        /// </summary>
        private unsafe int SetArrayProperty( char* pPropertyName,
                                int[] arrIndex,
                                IPBValue* pValue )
        {
            // Both fields are null only when the constructor received null, so this test acts as
            // the instance-handle check.
            if( (null != m_clsClass) && (null != m_allProperties) )
            {
                PropertyInfo proInfo = null;
                
                // The native name is read up to its terminating null character.
                string strPropertyName = new string( pPropertyName );
                proInfo = FindPropertyInfo( strPropertyName );
                if( null == proInfo )
                {
                    // GC.KeepAlive keeps this wrapper reachable up to each return; the same call
                    // is repeated on the exits that follow.
                    GC.KeepAlive( this );
                    return (int)( EnumDotNetErrorCode.DNR_INVALIDFUNCTIONNAME );
                }
                
                // A public setter is required, but this method does not invoke it; the element is
                // written into the array that the getter returns, and the property is not
                // reassigned.
                MethodInfo setInfo = proInfo.GetSetMethod();
                if( (null == setInfo) || (!setInfo.IsPublic) )
                {
                    GC.KeepAlive( this );
                    return (int)( EnumDotNetErrorCode.DNR_NOTPUBLICINSTANCEFUNCTIONNAME );
                }
                
                // This call runs the property getter and yields the array object that the element
                // store below changes in place.
                object objArray = proInfo.GetValue( m_clsClass,
                                                    BindingFlags.SetProperty,
                                                    null,
                                                    null,
                                                    null );
                // A property that currently holds null has no array to write into, so the set
                // reports DNR_GETFUNCITONRETURNVALUEFAILED, the same code the get path uses.
                if( null == objArray )
                {
                    GC.KeepAlive( this );
                    return (int)( EnumDotNetErrorCode.DNR_GETFUNCITONRETURNVALUEFAILED );
                }
                
                // The incoming native value is converted before the array type is examined, so a
                // conversion failure is reported even for an unsupported property type.
                ICSValue objValue = CCSValue.FromPBValue( pValue );
                // Null from FromPBValue means the native value could not be turned into a managed
                // wrapper.
                if( null == objValue )
                {
                    GC.KeepAlive( this );
                    return (int)( EnumDotNetErrorCode.DNR_SETMETHODARGFAILED );
                }
                // The wrapper's plain object value is what Array.SetValue receives in the element
                // helpers.
                bool bSucc = SetArrayElement( objArray, arrIndex, objValue.GetValue() );
                
                GC.KeepAlive( this );
                // An unsupported array type and a failed conversion both map to
                // DNR_SETMETHODARGFAILED; exceptions from the store itself are not caught and
                // reach the caller.
                return (int)( (bSucc == false) ? EnumDotNetErrorCode.DNR_SETMETHODARGFAILED : EnumDotNetErrorCode.DNR_FUNCTIONSUCCESSED );
            }
            
            return (int)( EnumDotNetErrorCode.DNR_INVALIDINSTANCEHANDLE );
        }
        
        /// <summary>
        /// Requests a one-byte boolean whenever this return value is marshaled; within managed
        /// calls it is an ordinary bool.
        /// </summary>
        [return: MarshalAs( UnmanagedType.U1 )]
        private bool SetArrayElement( object objArray,
                                        int[] arrIndex,
                                        object objValue )
        {
            bool bSet = false;
            
            // Rank is taken from the index count, not from the array, so a single index against a
            // rank-2 property goes to the one-dimensional helper, whose exact rank-1 type tests
            // all fail and return false.
            int iRank = arrIndex.Length;
            switch( iRank )
            {
            case 1:
                bSet = SetOneDimensionalArrayElement( objArray, arrIndex[0], objValue );
                break;
            case 2:
                bSet = SetTwoDimensionalArrayElement( objArray,
                                                    arrIndex[0],
                                                    arrIndex[1],
                                                    objValue );
                break;
            }
            
            // Any index count other than 1 or 2 leaves bSet false; the public methods here only
            // build counts of 1 and 2.
            return bSet;
        }

        /**********************************/
        /* return true if succeed, else return false */
        /**********************************/
        [return: MarshalAs( UnmanagedType.U1 )]
        private bool SetOneDimensionalArrayElement( object objArray,
                                            int iIndex,
                                            object objValue )
        {
            // Starts false, so an array type missing from the chain reports failure instead of
            // throwing.
            bool bSet = false;
            
            // Matching compares the exact runtime type, so arrays of unlisted element types,
            // jagged arrays and arrays such as object[] all miss every branch.
            Type rObj = objArray.GetType();
            if( rObj == typeof( byte?[] ) )
            {
                ( (byte?[])objArray ).SetValue( objValue, iIndex );
                // Array.SetValue throws if the value cannot be converted to the element type or
                // the index is outside the bounds, so bSet becomes true only after a store that
                // did not throw.
                bSet = true;
            }
            else if( rObj == typeof( char?[] ) )
            {
                ( (char?[])objArray ).SetValue( objValue, iIndex );
                bSet = true;
            }
            else if( rObj == typeof( short?[] ) )
            {
                ( (short?[])objArray ).SetValue( objValue, iIndex );
                bSet = true;
            }
            else if( rObj == typeof( ushort?[] ) )
            {
                ( (ushort?[])objArray ).SetValue( objValue, iIndex );
                bSet = true;
            }
            else if( rObj == typeof( int?[] ) )
            {
                ( (int?[])objArray ).SetValue( objValue, iIndex );
                bSet = true;
            }
            else if( rObj == typeof( uint?[] ) )
            {
                ( (uint?[])objArray ).SetValue( objValue, iIndex );
                bSet = true;
            }
            else if( rObj == typeof( long?[] ) )
            {
                ( (long?[])objArray ).SetValue( objValue, iIndex );
                bSet = true;
            }
            else if( rObj == typeof( ulong?[] ) )
            {
                ( (ulong?[])objArray ).SetValue( objValue, iIndex );
                bSet = true;
            }
            else if( rObj == typeof( float?[] ) )
            {
                ( (float?[])objArray ).SetValue( objValue, iIndex );
                bSet = true;
            }
            else if( rObj == typeof( double?[] ) )
            {
                ( (double?[])objArray ).SetValue( objValue, iIndex );
                bSet = true;
            }
            else if( rObj == typeof( decimal?[] ) )
            {
                ( (decimal?[])objArray ).SetValue( objValue, iIndex );
                bSet = true;
            }
            else if( rObj == typeof( string[] ) )
            {
                ( (string[])objArray ).SetValue( objValue, iIndex );
                // String appears once, among the nullable types, because it is already a reference
                // type that accepts null elements.
                bSet = true;
            }
            else if( rObj == typeof( bool?[] ) )
            {
                ( (bool?[])objArray ).SetValue( objValue, iIndex );
                bSet = true;
            }
            else if( rObj == typeof( DateTime?[] ) )
            {
                ( (DateTime?[])objArray ).SetValue( objValue, iIndex );
                bSet = true;
            }
            else if( rObj == typeof( byte[] ) )
            {
                ( (byte[])objArray ).SetValue( objValue, iIndex );
                // The plain value-type arrays follow the nullable ones; int[] and int?[] are
                // distinct runtime types, so each needs its own branch and the order does not
                // change which one matches.
                bSet = true;
            }
            else if( rObj == typeof( char[] ) )
            {
                ( (char[])objArray ).SetValue( objValue, iIndex );
                bSet = true;
            }
            else if( rObj == typeof( short[] ) )
            {
                ( (short[])objArray ).SetValue( objValue, iIndex );
                bSet = true;
            }
            else if( rObj == typeof( ushort[] ) )
            {
                ( (ushort[])objArray ).SetValue( objValue, iIndex );
                bSet = true;
            }
            else if( rObj == typeof( int[] ) )
            {
                ( (int[])objArray ).SetValue( objValue, iIndex );
                bSet = true;
            }
            else if( rObj == typeof( uint[] ) )
            {
                ( (uint[])objArray ).SetValue( objValue, iIndex );
                bSet = true;
            }
            else if( rObj == typeof( long[] ) )
            {
                ( (long[])objArray ).SetValue( objValue, iIndex );
                bSet = true;
            }
            else if( rObj == typeof( ulong[] ) )
            {
                ( (ulong[])objArray ).SetValue( objValue, iIndex );
                bSet = true;
            }
            else if( rObj == typeof( float[] ) )
            {
                ( (float[])objArray ).SetValue( objValue, iIndex );
                bSet = true;
            }
            else if( rObj == typeof( double[] ) )
            {
                ( (double[])objArray ).SetValue( objValue, iIndex );
                bSet = true;
            }
            else if( rObj == typeof( decimal[] ) )
            {
                ( (decimal[])objArray ).SetValue( objValue, iIndex );
                bSet = true;
            }
            else if( rObj == typeof( bool[] ) )
            {
                ( (bool[])objArray ).SetValue( objValue, iIndex );
                bSet = true;
            }
            else if( rObj == typeof( DateTime[] ) )
            {
                ( (DateTime[])objArray ).SetValue( objValue, iIndex );
                bSet = true;
            }
            
            // Every branch reaches this point, matched or not, because none of them returns early.
            GC.KeepAlive( this );
            return bSet;
        }

        /**********************************/
        /* return true if succeed, else return false */
        /**********************************/
        [return: MarshalAs( UnmanagedType.U1 )]
        private bool SetTwoDimensionalArrayElement( object objArray,
                                            int iFirstIndex,
                                            int iSecondIndex,
                                            object objValue )
        {
            // Same exact-type dispatch as the one-dimensional setter, over the rank-2 forms of the
            // same element types.
            bool bSet = false;
            
            // typeof(int[,]) differs from typeof(int[][]), so only rectangular arrays can match
            // here.
            Type rObj = objArray.GetType();
            if( rObj == typeof( byte?[,] ) )
            {
                ( (byte?[,])objArray ).SetValue( objValue, iFirstIndex, iSecondIndex );
                // Array.SetValue takes the indices in dimension order; with the earlier example
                // the value lands at [1, 2].
                bSet = true;
            }
            else if( rObj == typeof( char?[,] ) )
            {
                ( (char?[,])objArray ).SetValue( objValue, iFirstIndex, iSecondIndex );
                bSet = true;
            }
            else if( rObj == typeof( short?[,] ) )
            {
                ( (short?[,])objArray ).SetValue( objValue, iFirstIndex, iSecondIndex );
                bSet = true;
            }
            else if( rObj == typeof( ushort?[,] ) )
            {
                ( (ushort?[,])objArray ).SetValue( objValue, iFirstIndex, iSecondIndex );
                bSet = true;
            }
            else if( rObj == typeof( int?[,] ) )
            {
                ( (int?[,])objArray ).SetValue( objValue, iFirstIndex, iSecondIndex );
                bSet = true;
            }
            else if( rObj == typeof( uint?[,] ) )
            {
                ( (uint?[,])objArray ).SetValue( objValue, iFirstIndex, iSecondIndex );
                bSet = true;
            }
            else if( rObj == typeof( long?[,] ) )
            {
                ( (long?[,])objArray ).SetValue( objValue, iFirstIndex, iSecondIndex );
                bSet = true;
            }
            else if( rObj == typeof( ulong?[,] ) )
            {
                ( (ulong?[,])objArray ).SetValue( objValue, iFirstIndex, iSecondIndex );
                bSet = true;
            }
            else if( rObj == typeof( float?[,] ) )
            {
                ( (float?[,])objArray ).SetValue( objValue, iFirstIndex, iSecondIndex );
                bSet = true;
            }
            else if( rObj == typeof( double?[,] ) )
            {
                ( (double?[,])objArray ).SetValue( objValue, iFirstIndex, iSecondIndex );
                bSet = true;
            }
            else if( rObj == typeof( decimal?[,] ) )
            {
                ( (decimal?[,])objArray ).SetValue( objValue, iFirstIndex, iSecondIndex );
                bSet = true;
            }
            else if( rObj == typeof( string[,] ) )
            {
                ( (string[,])objArray ).SetValue( objValue, iFirstIndex, iSecondIndex );
                bSet = true;
            }
            else if( rObj == typeof( bool?[,] ) )
            {
                ( (bool?[,])objArray ).SetValue( objValue, iFirstIndex, iSecondIndex );
                bSet = true;
            }
            else if( rObj == typeof( DateTime?[,] ) )
            {
                ( (DateTime?[,])objArray ).SetValue( objValue, iFirstIndex, iSecondIndex );
                bSet = true;
            }
            else if( rObj == typeof( byte[,] ) )
            {
                ( (byte[,])objArray ).SetValue( objValue, iFirstIndex, iSecondIndex );
                bSet = true;
            }
            else if( rObj == typeof( char[,] ) )
            {
                ( (char[,])objArray ).SetValue( objValue, iFirstIndex, iSecondIndex );
                bSet = true;
            }
            else if( rObj == typeof( short[,] ) )
            {
                ( (short[,])objArray ).SetValue( objValue, iFirstIndex, iSecondIndex );
                bSet = true;
            }
            else if( rObj == typeof( ushort[,] ) )
            {
                ( (ushort[,])objArray ).SetValue( objValue, iFirstIndex, iSecondIndex );
                bSet = true;
            }
            else if( rObj == typeof( int[,] ) )
            {
                ( (int[,])objArray ).SetValue( objValue, iFirstIndex, iSecondIndex );
                bSet = true;
            }
            else if( rObj == typeof( uint[,] ) )
            {
                ( (uint[,])objArray ).SetValue( objValue, iFirstIndex, iSecondIndex );
                bSet = true;
            }
            else if( rObj == typeof( long[,] ) )
            {
                ( (long[,])objArray ).SetValue( objValue, iFirstIndex, iSecondIndex );
                bSet = true;
            }
            else if( rObj == typeof( ulong[,] ) )
            {
                ( (ulong[,])objArray ).SetValue( objValue, iFirstIndex, iSecondIndex );
                bSet = true;
            }
            else if( rObj == typeof( float[,] ) )
            {
                ( (float[,])objArray ).SetValue( objValue, iFirstIndex, iSecondIndex );
                bSet = true;
            }
            else if( rObj == typeof( double[,] ) )
            {
                ( (double[,])objArray ).SetValue( objValue, iFirstIndex, iSecondIndex );
                bSet = true;
            }
            else if( rObj == typeof( decimal[,] ) )
            {
                ( (decimal[,])objArray ).SetValue( objValue, iFirstIndex, iSecondIndex );
                bSet = true;
            }
            else if( rObj == typeof( bool[,] ) )
            {
                ( (bool[,])objArray ).SetValue( objValue, iFirstIndex, iSecondIndex );
                bSet = true;
            }
            else if( rObj == typeof( DateTime[,] ) )
            {
                ( (DateTime[,])objArray ).SetValue( objValue, iFirstIndex, iSecondIndex );
                bSet = true;
            }
            
            GC.KeepAlive( this );
            // False only when the runtime type matched no branch; out-of-range indices throw
            // instead of returning false.
            return bSet;
        }
        
        /// <summary>
        /// Follows the setter's check order but needs a public getter, and reports both a null
        /// array and an unsupported element type as DNR_GETFUNCITONRETURNVALUEFAILED.
        /// </summary>
        private unsafe int GetArrayProperty( char* pPropertyName,
                                int[] arrIndex,
                                IPBValue** ppReturnValue )
        {
            if( (null != m_clsClass) && (null != m_allProperties) )
            {
                PropertyInfo proInfo = null;
                
                string strPropertyName = new string( pPropertyName );
                proInfo = FindPropertyInfo( strPropertyName );
                if( null == proInfo )
                {
                    GC.KeepAlive( this );
                    return (int)( EnumDotNetErrorCode.DNR_INVALIDFUNCTIONNAME );
                }
                
                MethodInfo getInfo = proInfo.GetGetMethod();
                // A missing or non-public getter is rejected before GetValue would run it.
                if( (null == getInfo) || (!getInfo.IsPublic) )
                {
                    GC.KeepAlive( this );
                    return (int)( EnumDotNetErrorCode.DNR_NOTPUBLICINSTANCEFUNCTIONNAME );
                }
                
                object objArray = proInfo.GetValue( m_clsClass,
                                                    BindingFlags.GetProperty,
                                                    null,
                                                    null,
                                                    null );
                // Any early failure leaves the previously returned value untouched, because
                // Release is reached only after every check passes.
                if( null == objArray )
                {
                    GC.KeepAlive( this );
                    return (int)( EnumDotNetErrorCode.DNR_GETFUNCITONRETURNVALUEFAILED );
                }
                
                // Null here means an unsupported array type or index count; out-of-range element
                // reads throw inside the helpers and are not caught.
                ICSValue objValue = GetArrayElement( objArray, arrIndex );
                if( null == objValue )
                {
                    GC.KeepAlive( this );
                    return (int)( EnumDotNetErrorCode.DNR_GETFUNCITONRETURNVALUEFAILED );
                }
                
                // The value handed out stays owned here until the next get or Release.
                Release();
                // The previous value is freed just above, so a pointer that an earlier get
                // returned must not be used once this get succeeds.
                m_pPBValue = CCSValue.ToPBValue( objValue );
                (*ppReturnValue) = m_pPBValue;
                
                GC.KeepAlive( this );
                return (int)( EnumDotNetErrorCode.DNR_FUNCTIONSUCCESSED );
            }
            
            return (int)( EnumDotNetErrorCode.DNR_INVALIDINSTANCEHANDLE );
        }
        
        /// <summary>
        /// Same rank dispatch as SetArrayElement, with null standing for failure instead of false.
        /// </summary>
        private ICSValue GetArrayElement( object objArray, int[] pIndex )
        {
            ICSValue objValue = null;
            
            int iRank = pIndex.Length;
            switch( iRank )
            {
            case 1:
                objValue = GetOneDimensionalArrayElement( objArray, pIndex[0] );
                break;
            case 2:
                objValue = GetTwoDimensionalArrayElement( objArray,
                                                    pIndex[0],
                                                    pIndex[1] );
                break;
            }
            
            // Null when pIndex has neither 1 nor 2 entries.
            return objValue;
        }

        /***********************************/
        /* return null if failed, else return CCSValue */
        /***********************************/
        private ICSValue GetOneDimensionalArrayElement( object objArray, int iIndex )
        {
            // A new wrapper is created before the type checks. When the array type is not listed,
            // the wrapper is dropped and this method returns null.
            ICSValue objValue = null;
            
            Type rObj = objArray.GetType();
            objValue = new CCSValue();
            if( rObj == typeof( byte?[] ) )
            {
                byte?[] my_data = (byte?[]) objArray;
                // The element is passed as an object, so a nullable element without a value boxes
                // to null and its element type is lost; the IsNull block below sets it again.
                objValue.SetValue( my_data[iIndex] );
            }
            else if( rObj == typeof( char?[] ) )
            {
                char?[] my_data = (char?[]) objArray;
                objValue.SetValue( my_data[iIndex] );
            }
            else if( rObj == typeof( short?[] ) )
            {
                short?[] my_data = (short?[]) objArray;
                objValue.SetValue( my_data[iIndex] );
            }
            else if( rObj == typeof( ushort?[] ) )
            {
                ushort?[] my_data = (ushort?[]) objArray;
                objValue.SetValue( my_data[iIndex] );
            }
            else if( rObj == typeof( int?[] ) )
            {
                int?[] my_data = (int?[]) objArray;
                objValue.SetValue( my_data[iIndex] );
            }
            else if( rObj == typeof( uint?[] ) )
            {
                uint?[] my_data = (uint?[]) objArray;
                objValue.SetValue( my_data[iIndex] );
            }
            else if( rObj == typeof( long?[] ) )
            {
                long?[] my_data = (long?[]) objArray;
                objValue.SetValue( my_data[iIndex] );
            }
            else if( rObj == typeof( ulong?[] ) )
            {
                ulong?[] my_data = (ulong?[]) objArray;
                objValue.SetValue( my_data[iIndex] );
            }
            else if( rObj == typeof( float?[] ) )
            {
                float?[] my_data = (float?[]) objArray;
                objValue.SetValue( my_data[iIndex] );
            }
            else if( rObj == typeof( double?[] ) )
            {
                double?[] my_data = (double?[]) objArray;
                objValue.SetValue( my_data[iIndex] );
            }
            else if( rObj == typeof( decimal?[] ) )
            {
                decimal?[] my_data = (decimal?[]) objArray;
                objValue.SetValue( my_data[iIndex] );
            }
            else if( rObj == typeof( string[] ) )
            {
                string[] my_data = (string[]) objArray;
                // A null string element also arrives as null and takes the same IsNull path below.
                objValue.SetValue( my_data[iIndex] );
            }
            else if( rObj == typeof( bool?[] ) )
            {
                bool?[] my_data = (bool?[]) objArray;
                objValue.SetValue( my_data[iIndex] );
            }
            else if( rObj == typeof( DateTime?[] ) )
            {
                DateTime?[] my_data = (DateTime?[]) objArray;
                objValue.SetValue( my_data[iIndex] );
            }
            else if( rObj == typeof( byte[] ) )
            {
                byte[] my_data = (byte[]) objArray;
                objValue.SetValue( my_data[iIndex] );
            }
            else if( rObj == typeof( char[] ) )
            {
                char[] my_data = (char[]) objArray;
                objValue.SetValue( my_data[iIndex] );
            }
            else if( rObj == typeof( short[] ) )
            {
                short[] my_data = (short[]) objArray;
                objValue.SetValue( my_data[iIndex] );
            }
            else if( rObj == typeof( ushort[] ) )
            {
                ushort[] my_data = (ushort[]) objArray;
                objValue.SetValue( my_data[iIndex] );
            }
            else if( rObj == typeof( int[] ) )
            {
                int[] my_data = (int[]) objArray;
                objValue.SetValue( my_data[iIndex] );
            }
            else if( rObj == typeof( uint[] ) )
            {
                uint[] my_data = (uint[]) objArray;
                objValue.SetValue( my_data[iIndex] );
            }
            else if( rObj == typeof( long[] ) )
            {
                long[] my_data = (long[]) objArray;
                objValue.SetValue( my_data[iIndex] );
            }
            else if( rObj == typeof( ulong[] ) )
            {
                ulong[] my_data = (ulong[]) objArray;
                objValue.SetValue( my_data[iIndex] );
            }
            else if( rObj == typeof( float[] ) )
            {
                float[] my_data = (float[]) objArray;
                objValue.SetValue( my_data[iIndex] );
            }
            else if( rObj == typeof( double[] ) )
            {
                double[] my_data = (double[]) objArray;
                objValue.SetValue( my_data[iIndex] );
            }
            else if( rObj == typeof( decimal[] ) )
            {
                decimal[] my_data = (decimal[]) objArray;
                objValue.SetValue( my_data[iIndex] );
            }
            else if( rObj == typeof( bool[] ) )
            {
                bool[] my_data = (bool[]) objArray;
                objValue.SetValue( my_data[iIndex] );
            }
            else if( rObj == typeof( DateTime[] ) )
            {
                DateTime[] my_data = (DateTime[]) objArray;
                objValue.SetValue( my_data[iIndex] );
            }
            else
            {
                GC.KeepAlive( this );
                // Returns before the null-type step, so the caller sees null and reports a get
                // failure.
                return null;
            }
            
            // When the wrapper reports null, its type comes from the array instead: the loop
            // strips array levels until a type with no element type remains.
            if( objValue.IsNull() != 0 )
            {
                Type pType = objArray.GetType();
                // Example: int?[] yields Nullable<int> after one step, which has no element type,
                // so the loop stops there; string[] yields string.
                while( pType.HasElementType )
                    pType = pType.GetElementType();
                objValue.SetCSType( pType );
            }

            GC.KeepAlive( this );
            return objValue;
        }

        /***********************************/
        /* return null if failed, else return CCSValue */
        /***********************************/
        private ICSValue GetTwoDimensionalArrayElement( object objArray,
                                            int iFirstIndex,
                                            int iSecondIndex )
        {
            // Same structure as the one-dimensional getter, reading a rank-2 element by its two
            // 0-based indices.
            ICSValue objValue = null;
            
            Type rObj = objArray.GetType();
            // The wrapper is created before the type checks and discarded when none of them
            // matches.
            objValue = new CCSValue();
            if( rObj == typeof( byte?[,] ) )
            {
                byte?[,] my_data = (byte?[,]) objArray;
                // The indexer checks each dimension's bounds separately; for a 3 by 4 array, [2,
                // 3] is the last element and [3, 0] throws.
                objValue.SetValue( my_data[iFirstIndex, iSecondIndex] );
            }
            else if( rObj == typeof( char?[,] ) )
            {
                char?[,] my_data = (char?[,]) objArray;
                objValue.SetValue( my_data[iFirstIndex, iSecondIndex] );
            }
            else if( rObj == typeof( short?[,] ) )
            {
                short?[,] my_data = (short?[,]) objArray;
                objValue.SetValue( my_data[iFirstIndex, iSecondIndex] );
            }
            else if( rObj == typeof( ushort?[,] ) )
            {
                ushort?[,] my_data = (ushort?[,]) objArray;
                objValue.SetValue( my_data[iFirstIndex, iSecondIndex] );
            }
            else if( rObj == typeof( int?[,] ) )
            {
                int?[,] my_data = (int?[,]) objArray;
                objValue.SetValue( my_data[iFirstIndex, iSecondIndex] );
            }
            else if( rObj == typeof( uint?[,] ) )
            {
                uint?[,] my_data = (uint?[,]) objArray;
                objValue.SetValue( my_data[iFirstIndex, iSecondIndex] );
            }
            else if( rObj == typeof( long?[,] ) )
            {
                long?[,] my_data = (long?[,]) objArray;
                objValue.SetValue( my_data[iFirstIndex, iSecondIndex] );
            }
            else if( rObj == typeof( ulong?[,] ) )
            {
                ulong?[,] my_data = (ulong?[,]) objArray;
                objValue.SetValue( my_data[iFirstIndex, iSecondIndex] );
            }
            else if( rObj == typeof( float?[,] ) )
            {
                float?[,] my_data = (float?[,]) objArray;
                objValue.SetValue( my_data[iFirstIndex, iSecondIndex] );
            }
            else if( rObj == typeof( double?[,] ) )
            {
                double?[,] my_data = (double?[,]) objArray;
                objValue.SetValue( my_data[iFirstIndex, iSecondIndex] );
            }
            else if( rObj == typeof( decimal?[,] ) )
            {
                decimal?[,] my_data = (decimal?[,]) objArray;
                objValue.SetValue( my_data[iFirstIndex, iSecondIndex] );
            }
            else if( rObj == typeof( string[,] ) )
            {
                string[,] my_data = (string[,]) objArray;
                // String is the only reference element type listed, so arrays such as object[,]
                // fall through to the else branch.
                objValue.SetValue( my_data[iFirstIndex, iSecondIndex] );
            }
            else if( rObj == typeof( bool?[,] ) )
            {
                bool?[,] my_data = (bool?[,]) objArray;
                objValue.SetValue( my_data[iFirstIndex, iSecondIndex] );
            }
            else if( rObj == typeof( DateTime?[,] ) )
            {
                DateTime?[,] my_data = (DateTime?[,]) objArray;
                objValue.SetValue( my_data[iFirstIndex, iSecondIndex] );
            }
            else if( rObj == typeof( byte[,] ) )
            {
                byte[,] my_data = (byte[,]) objArray;
                objValue.SetValue( my_data[iFirstIndex, iSecondIndex] );
            }
            else if( rObj == typeof( char[,] ) )
            {
                char[,] my_data = (char[,]) objArray;
                objValue.SetValue( my_data[iFirstIndex, iSecondIndex] );
            }
            else if( rObj == typeof( short[,] ) )
            {
                short[,] my_data = (short[,]) objArray;
                objValue.SetValue( my_data[iFirstIndex, iSecondIndex] );
            }
            else if( rObj == typeof( ushort[,] ) )
            {
                ushort[,] my_data = (ushort[,]) objArray;
                objValue.SetValue( my_data[iFirstIndex, iSecondIndex] );
            }
            else if( rObj == typeof( int[,] ) )
            {
                int[,] my_data = (int[,]) objArray;
                objValue.SetValue( my_data[iFirstIndex, iSecondIndex] );
            }
            else if( rObj == typeof( uint[,] ) )
            {
                uint[,] my_data = (uint[,]) objArray;
                objValue.SetValue( my_data[iFirstIndex, iSecondIndex] );
            }
            else if( rObj == typeof( long[,] ) )
            {
                long[,] my_data = (long[,]) objArray;
                objValue.SetValue( my_data[iFirstIndex, iSecondIndex] );
            }
            else if( rObj == typeof( ulong[,] ) )
            {
                ulong[,] my_data = (ulong[,]) objArray;
                objValue.SetValue( my_data[iFirstIndex, iSecondIndex] );
            }
            else if( rObj == typeof( float[,] ) )
            {
                float[,] my_data = (float[,]) objArray;
                objValue.SetValue( my_data[iFirstIndex, iSecondIndex] );
            }
            else if( rObj == typeof( double[,] ) )
            {
                double[,] my_data = (double[,]) objArray;
                objValue.SetValue( my_data[iFirstIndex, iSecondIndex] );
            }
            else if( rObj == typeof( decimal[,] ) )
            {
                decimal[,] my_data = (decimal[,]) objArray;
                objValue.SetValue( my_data[iFirstIndex, iSecondIndex] );
            }
            else if( rObj == typeof( bool[,] ) )
            {
                bool[,] my_data = (bool[,]) objArray;
                objValue.SetValue( my_data[iFirstIndex, iSecondIndex] );
            }
            else if( rObj == typeof( DateTime[,] ) )
            {
                DateTime[,] my_data = (DateTime[,]) objArray;
                objValue.SetValue( my_data[iFirstIndex, iSecondIndex] );
            }
            else
            {
                GC.KeepAlive( this );
                // Unmatched rank-2 types end here with null, which GetArrayProperty turns into
                // DNR_GETFUNCITONRETURNVALUEFAILED.
                return null;
            }
            
            if( objValue.IsNull() != 0 )
            {
                Type pType = objArray.GetType();
                // HasElementType follows array nesting, not dimensions, so for DateTime?[,] one
                // step already yields Nullable<DateTime>.
                while( pType.HasElementType )
                    pType = pType.GetElementType();
                objValue.SetCSType( pType );
            }
            
            GC.KeepAlive( this );
            return objValue;
        }
        
        /// <summary>
        /// Frees the element value last handed out by a get.
        /// </summary>
        public unsafe void Release()
        {
            // Frees the value the last get handed out; after this, the pointer that get returned
            // must not be used.
            IPBValue.Free( m_pPBValue );
            // Clearing the field means a second Release passes null to Free rather than the
            // pointer already freed.
            m_pPBValue = null;
            GC.KeepAlive( this );
        }
        
        // return PropertyInfo if find, else return null
        private PropertyInfo FindPropertyInfo( string strPropertyName )
        {
            // Linear search over the cached properties, so each get and set costs time in
            // proportion to the property count.
            int i = 0;
            for( i = 0; i < m_allProperties.Length; i++ )
            {
                PropertyInfo proInfo = m_allProperties[i];
                
                // Ordinal case-insensitive comparison: "count" matches a property named Count, and
                // when two names differ only in case the one earlier in the cached array wins.
                bool bComp = strPropertyName.Equals( proInfo.Name,
                                                    StringComparison.OrdinalIgnoreCase );
                if( bComp == true )
                {
                    return proInfo;
                }
            }
            GC.KeepAlive( this );
            // Null here becomes DNR_INVALIDFUNCTIONNAME in both the get and set paths.
            return null;
        }
    }
}
