/*
 * Checks whether a set of runtime argument values can be passed to a method described by
 * reflection ParameterInfo, and reshapes those values so a reflective call can accept them.
 * ArguemntListIsMatch grades each non-null argument with ObjectTypeIsEqual in exact mode or
 * ObjectTypeIsEqualWithFuzzy in loose mode, and requires a default value for every parameter past
 * the supplied ones. The fuzzy grader returns a code: 1 same, 2 number, 3 array with another
 * element type, 4 enum, 0 no match. DealFuzzyArgumentList turns codes 2 to 4 into calls to the
 * Convert* helpers, which rebuild values in the parameter's type and clamp them to its range.
 * DealDefaultArgumentList pads a short argument array with the parameters' raw default values, and
 * all members are static with no shared state.
 */
using System;

namespace DotNetInvokerNS
{
    /// <summary>
    /// Has no fields. Each method works only on its own arguments and on Type and ParameterInfo
    /// objects, so no call depends on an earlier one through stored state.
    /// </summary>
    public class CArgumentHelper
    {
        /// <summary>
        /// Strict test that returns 1 when an argument of runtime type typPB fits a parameter of
        /// type typReal, else 0. After the exact comparison it tries the Nullable unwrap. It then
        /// tries a fixed set of simple names that lets a COM object, or either proxy type, fill a
        /// parameter whose type is named IAdoConnectionProxy or AdoConnectionProxy. Only Type.Name
        /// is compared there, so namespaces play no part.
        /// </summary>
        public static int ObjectTypeIsEqual(Type typReal, Type typPB)
        {
            // Parameters declared ref or out report a by-ref Type such as Int32&, while GetType on
            // a value never does. The parameter side is therefore unwrapped first: a ref int
            // parameter with an Int32 argument matches at the next test.
            Type typKey = typReal;
            if (typReal.IsByRef == true)
            {
                typKey = typReal.GetElementType();
            }
            if (typKey == typPB)
            {
                return 1;
            }
            // typKey is already free of the by-ref wrapper, so the Nullable helper never sees a
            // name ending in &. Example: a ref int? parameter arrives here as Nullable<Int32>, and
            // an Int32 argument matches its generic argument.
            if (CArgumentHelper.ObjectTypeIsEqualByNullable(typKey, typPB) == 1)
            {
                return 1;
            }
            string strPBTypeName = typPB.Name;
            string strRealTypeName = typKey.Name;
            // __ComObject is the runtime class name of a COM object wrapper. A COM object
            // therefore passes for a parameter with either proxy name without any interface check,
            // and so does an argument whose own type carries one of the proxy names.
            if ((strRealTypeName.Equals("IAdoConnectionProxy") == true || strRealTypeName.Equals("AdoConnectionProxy") == true) &&
                (strPBTypeName.Equals("__ComObject") == true || strPBTypeName.Equals("IAdoConnectionProxy") == true || strPBTypeName.Equals("AdoConnectionProxy") == true))
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Returns 1 when typPB equals typReal or, for a Nullable&lt;T&gt; parameter, equals T. A
        /// boxed Nullable value reports its underlying type from GetType, which is why an Int32
        /// argument has to be compared with the T of Nullable&lt;Int32&gt; rather than with the
        /// Nullable type itself.
        /// </summary>
        public static int ObjectTypeIsEqualByNullable(Type typReal, Type typPB)
        {
            Type typKey = typReal;
            // The test is on the type's simple name, so the first generic argument is taken as the
            // key. Example: Nullable<Double> has the name Nullable`1 and yields Double.
            if (typReal.Name.IndexOf("Nullable`1", 0) >= 0)
            {
                Type[] typRealArg = typReal.GetGenericArguments();
                typKey = typRealArg[0];
            }
            if (typKey == typPB)
            {
                if (typReal.IsArray == typPB.IsArray)
                {
                    return 1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Loose test used when no exact overload is required. The result is a code that
        /// DealFuzzyArgumentList acts on: 1 means the value can be passed as is, 2 means both sides
        /// are numbers and ConvertToObjectFromObject must convert, 3 means arrays of equal rank
        /// with different element types, 4 means an enum parameter, and 0 means no match. The
        /// checks run in this order and the first hit wins, so a value that already fits never gets
        /// a conversion code.
        /// </summary>
        public static int ObjectTypeIsEqualWithFuzzy(Type typReal, Type typPB)
        {
            if (CArgumentHelper.ObjectTypeIsEqual(typReal, typPB) == 1)
            {
                return 1;
            }
            // Code 2 needs the argument to be a plain numeric type and the parameter to be numeric
            // in its plain, by-ref, Nullable or by-ref Nullable form. Example: an Int32 argument
            // with a ref double? parameter fails the strict test, fails IsNumber, IsNumberRef and
            // IsNumberNullable, and passes IsNumberNullableRef, giving 2.
            if (CArgumentHelper.IsNumber(typPB) == 1)
            {
                if (CArgumentHelper.IsNumber(typReal) == 1)
                {
                    return 2;
                }
                else if (CArgumentHelper.IsNumberRef(typReal) == 1)
                {
                    return 2;
                }
                else if (CArgumentHelper.IsNumberNullable(typReal) == 1)
                {
                    return 2;
                }
                else if (CArgumentHelper.IsNumberNullableRef(typReal) == 1)
                {
                    return 2;
                }
            }
            // By-ref is stripped only at this point because the numeric checks above test the
            // by-ref forms themselves. From here on, typReal is the element type, so the redundant
            // strip further down finds nothing to remove.
            if (typReal.IsByRef == true)
            {
                typReal = typReal.GetElementType();
            }
            // Example: an int[] parameter with a double[] argument has rank 1 on both sides and
            // element types Int32 and Double, so the code is 3. Arrays with equal element types
            // were already caught by the strict test. Arrays of unequal rank fall through to the
            // checks below.
            if (typReal.IsArray == true && typPB.IsArray == true)
            {
                if (typReal.GetArrayRank() == typPB.GetArrayRank())
                {
                    Type[] typPBArg = new Type[] { typPB.GetElementType() };
                    if (typPBArg.Length > 0)
                    {
                        if (typReal.GetElementType() != typPBArg[0])
                        {
                            return 3;
                        }
                    }
                }
            }
            // Every enum type has System.Enum as its direct base type. Any enum parameter
            // therefore gets code 4 here once the earlier checks have failed, whatever the
            // argument's type. ConvertToEnumFromInt32 then builds the enum value with
            // Enum.ToObject.
            if (typReal.BaseType == Type.GetType("System.Enum"))
            {
                return 4;
            }
            // In this file typPB always comes from GetType on a value, which gives a class or a
            // value type and never an interface. Value-type arguments therefore skip these tests.
            // A hit means a plain reference assignment is enough, so the code is 1.
            if (typPB.IsClass == true || typPB.IsInterface == true)
            {
                Type typKey = typReal;
                if (typReal.IsByRef == true)
                {
                    typKey = typReal.GetElementType();
                }
                // IsEquivalentTo is true for identical types and for COM types that the runtime
                // treats as type-equivalent across assemblies.
                if (typPB.IsEquivalentTo(typKey))
                {
                    return 1;
                }
                // Example: an object parameter with a string argument passes here, because String
                // derives from Object. IsSubclassOf is false when typKey is an interface.
                if (typPB.IsSubclassOf(typKey))
                {
                    return 1;
                }
                // IsAssignableFrom also covers an interface parameter implemented by the
                // argument's class, which IsSubclassOf does not. Example: an IDisposable parameter
                // with an instance of a class that implements it.
                if (typKey.IsAssignableFrom(typPB) == true)
                {
                    return 1;
                }
            }
            return 0;
        }
        //判断参数是不是数字
        public static int IsNumber(Type typeData)
        {
            // Returns 1 for the nine type codes Int16 through Decimal listed below. Byte, SByte
            // and Char are not among them, so they never get code 2. Type.GetTypeCode gives Object
            // for by-ref and Nullable types, which is why the three helpers below test those forms
            // separately. For an enum it gives the underlying type's code, so an enum argument
            // based on Int32 counts as a number here.
            switch (Type.GetTypeCode(typeData))
            {
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return 1;
                default:
                    return 0;
            }
        }
        //判断参数是不是ref对象数字
        public static int IsNumberRef(Type typData)
        {
            // Type.GetType with a trailing & resolves the by-ref form of the named type. That is
            // the same Type object that ParameterInfo.ParameterType reports for a ref or out
            // parameter, so a reference comparison is enough. The nine types are the ones IsNumber
            // accepts.
            if (typData == Type.GetType("System.Int16&") ||
                typData == Type.GetType("System.UInt16&") ||
                typData == Type.GetType("System.Int32&") ||
                typData == Type.GetType("System.UInt32&") ||
                typData == Type.GetType("System.Int64&") ||
                typData == Type.GetType("System.UInt64&") ||
                typData == Type.GetType("System.Single&") ||
                typData == Type.GetType("System.Double&") ||
                typData == Type.GetType("System.Decimal&"))
            {
                return 1;
            }
            return 0;
        }
        //判断一个参数是不是可空数字类型
        public static int IsNumberNullable(Type typData)
        {
            // Matches Nullable<T> for the same nine numerics. A Nullable parameter cannot be
            // recognised through GetTypeCode, which returns Object for it.
            if (typData == typeof(Nullable<Int16>) ||
                typData == typeof(Nullable<UInt16>) ||
                typData == typeof(Nullable<Int32>) ||
                typData == typeof(Nullable<UInt32>) ||
                typData == typeof(Nullable<Int64>) ||
                typData == typeof(Nullable<UInt64>) ||
                typData == typeof(Nullable<Single>) ||
                typData == typeof(Nullable<Double>) ||
                typData == typeof(Nullable<Decimal>))
            {
                return 1;
            }
            return 0;
        }
        //判断一个参数是不是ref类型的可空数字类型
        public static int IsNumberNullableRef(Type typData)
        {
            // Matches the by-ref forms of the Nullable numerics, as a ref or out parameter of type
            // int? and similar reports them. The strings use the runtime's generic notation: the
            // type argument in square brackets, followed by &.
            if (typData == Type.GetType("System.Nullable`1[System.Int16]&") ||
                typData == Type.GetType("System.Nullable`1[System.UInt16]&") ||
                typData == Type.GetType("System.Nullable`1[System.Int32]&") ||
                typData == Type.GetType("System.Nullable`1[System.UInt32]&") ||
                typData == Type.GetType("System.Nullable`1[System.Int64]&") ||
                typData == Type.GetType("System.Nullable`1[System.UInt64]&") ||
                typData == Type.GetType("System.Nullable`1[System.Single]&") ||
                typData == Type.GetType("System.Nullable`1[System.Double]&") ||
                typData == Type.GetType("System.Nullable`1[System.Decimal]&"))
            {
                return 1;
            }
            return 0;
        }

        //判断两个参数是否匹配
        public static int ArguemntListIsMatch(System.Reflection.ParameterInfo[] arrRealParam, object[] arrParam, int bExact)
        {
            // Returns 1 when arrParam can be passed to a method with parameters arrRealParam, else
            // 0. There must be at least as many parameters as arguments. Each non-null argument
            // must pass ObjectTypeIsEqual when bExact is non-zero, or ObjectTypeIsEqualWithFuzzy
            // otherwise. Every parameter past the last argument must carry a default value. Null
            // arguments are not checked, so a null is accepted for any parameter type here.
            int lResult = 0;
            int iPBIndex;
            object objArgData;
            System.Reflection.ParameterInfo refMethodParamInfo;
            int lPBCount = arrParam.Length;
            // More arguments than parameters skips both loops and leaves lResult at 0. Otherwise
            // the result starts at 1 and each loop below can only clear it.
            if (arrRealParam.Length >= lPBCount)
            {
                lResult = 1;
                for (int iIndex = 0; iIndex < lPBCount; iIndex++)
                {
                    refMethodParamInfo = arrRealParam[iIndex];
                    objArgData = arrParam[iIndex];
                    // The argument's type comes from GetType, so a boxed Nullable value is seen as
                    // its underlying type and an object as its most derived class.
                    if (objArgData != null)
                    {
                        if (bExact != 0)
                        {
                            if (CArgumentHelper.ObjectTypeIsEqual(refMethodParamInfo.ParameterType, objArgData.GetType()) == 0)
                            {
                                lResult = 0;
                                break;
                            }
                        }
                        else
                        {
                            // Fuzzy mode only needs a non-zero code here. The value itself is not
                            // changed; DealFuzzyArgumentList has to run to apply codes 2 to 4
                            // before the call.
                            if (CArgumentHelper.ObjectTypeIsEqualWithFuzzy(refMethodParamInfo.ParameterType, objArgData.GetType()) == 0)
                            {
                                lResult = 0;
                                break;
                            }
                        }
                    }
                }
                //如果方法的参数大于调用的参数，需要确定方法多余的参数是否允许为空
                for (iPBIndex = arrParam.Length; iPBIndex < arrRealParam.Length; iPBIndex++)
                {
                    // ParameterInfo.RawDefaultValue is DBNull.Value for a parameter with no
                    // default, so any such trailing parameter makes the result 0. Example: for
                    // (int a, string b = "x") with arguments {5}, a matches and b has a default,
                    // giving 1. For (int a, string b), the same arguments give 0. This loop has no
                    // break and never sets lResult back to 1, so a mismatch from the first loop
                    // stands.
                    object objVal = arrRealParam[iPBIndex].RawDefaultValue;
                    if (DBNull.Value == objVal)
                    {
                        lResult = 0;
                    }
                }
            }
            return lResult;
        }

        //处理模糊参数
        public static void DealFuzzyArgumentList(System.Reflection.ParameterInfo[] arrRealParam, ref object[] arrParam)
        {
            // Converts in place each non-null argument whose fuzzy code calls for it: 2 goes to
            // ConvertToObjectFromObject, 3 to ConvertToArrayObjectFromArrayObject and 4 to
            // ConvertToEnumFromInt32, each given the parameter's possibly by-ref type. Codes 0 and
            // 1 and null entries stay as they are. arrRealParam must have at least as many entries
            // as arrParam, as ArguemntListIsMatch requires; otherwise indexing it throws
            // IndexOutOfRangeException.
            int iIndex = 0;
            System.Reflection.ParameterInfo refMethodParamInfo;
            // arrBPTempObj is the same array as arrParam, not a copy. The writes below into
            // arrParam are therefore seen by the caller even though the ref itself is never
            // reassigned.
            object[] arrBPTempObj = arrParam;
            int lPBCount = arrBPTempObj.Length;
            object objArgData;
            int iIsEqual;
            for (iIndex = 0; iIndex < lPBCount; iIndex++)
            {
                refMethodParamInfo = arrRealParam[iIndex];
                objArgData = arrBPTempObj[iIndex];
                if (objArgData != null)
                {
                    // The code is computed again from the same two types, so it agrees with what
                    // ArguemntListIsMatch saw in fuzzy mode for this argument.
                    iIsEqual = CArgumentHelper.ObjectTypeIsEqualWithFuzzy(refMethodParamInfo.ParameterType, objArgData.GetType());
                    if (iIsEqual == 2)
                    {
                        // The new value is boxed as the plain target type, for example Int64 for a
                        // ref long or long? parameter, and replaces the argument at the same
                        // index.
                        arrParam[iIndex] = CArgumentHelper.ConvertToObjectFromObject(arrParam[iIndex], refMethodParamInfo.ParameterType);
                    }
                    else if (iIsEqual == 3)
                    {
                        arrParam[iIndex] = CArgumentHelper.ConvertToArrayObjectFromArrayObject(arrParam[iIndex], refMethodParamInfo.ParameterType);
                    }
                    else if (iIsEqual == 4)
                    {
                        arrParam[iIndex] = CArgumentHelper.ConvertToEnumFromInt32(arrParam[iIndex], refMethodParamInfo.ParameterType);
                    }
                }
            }
        }

        //处理默认值（可选参数）
        public static void DealDefaultArgumentList(System.Reflection.ParameterInfo[] arrRealParam, ref object[] arrParam)
        {
            // Pads the argument array when the method has more parameters than were supplied. The
            // supplied values are copied first, and each remaining slot takes that parameter's
            // RawDefaultValue. Example: three parameters with defaults "x" and 0 for the last two,
            // and arguments {5}, give {5, "x", 0}. With equal or fewer parameters nothing happens
            // and arrParam keeps its array.
            int iLoop;
            object[] arrTemp;
            int lPBCount = arrParam.Length;
            int lRealPhysicMethodParamCount = arrRealParam.Length;
            if (lRealPhysicMethodParamCount > lPBCount)
            {
                arrTemp = new object[lRealPhysicMethodParamCount];
                for (iLoop = 0; iLoop < lPBCount; iLoop++)
                {
                    arrTemp[iLoop] = arrParam[iLoop];
                }
                for (iLoop = arrParam.Length; iLoop < arrRealParam.Length; iLoop++)
                {
                    // A parameter without a default would put DBNull.Value into its slot.
                    // ArguemntListIsMatch returns 0 for such a method.
                    arrTemp[iLoop] = arrRealParam[iLoop].RawDefaultValue;
                }
                // A new array is handed back through ref, so the caller's original array keeps its
                // old length and contents.
                arrParam = arrTemp;
            }
        }

        //转换基本类型
        public static object ConvertToObjectFromObject(object objValue, Type typConvert)
        {
            // Converts one numeric value to the type named by typConvert, which may be plain,
            // by-ref, Nullable or by-ref Nullable. The result is boxed as the plain type, for
            // example an Int16 for a ref short? parameter. Values outside the target range are
            // first replaced by its limit, so Convert receives an in-range value. A null input
            // gives null. Array types and types outside the nine numerics come back unchanged.
            object objValConvert = null;
            Double fRealValue;
            Int64 lIntValue;
            Int64 lIntValue64;
            Int64 lUIntValue64;
            String strctConvert = typConvert.Name;
            if (objValue != null)
            {
                // The name of a by-ref array type such as Int32[]& contains '[' although IsArray
                // is false for it. The name test therefore also keeps by-ref arrays out of scalar
                // conversion. A Nullable type's name is Nullable`1 and passes.
                if (typConvert.IsArray != true && strctConvert.IndexOf('[') == -1)
                {
                    if (typConvert == Type.GetType("System.Int16") ||
                    typConvert == Type.GetType("System.Int16&") ||
                    typConvert == Type.GetType("System.Nullable`1[System.Int16]") ||
                    typConvert == Type.GetType("System.Nullable`1[System.Int16]&"))
                    {
                        // The value is widened to Int64 first so the range test works for integral
                        // and floating sources alike. Convert.ToInt64 rounds a fractional value to
                        // the nearest integer, with ties going to the even number. Example: Int32
                        // 40000 is above 32767 and becomes Int16 32767; Double -1.5 rounds to -2
                        // and stays.
                        lIntValue = Convert.ToInt64(objValue);
                        //处理超出范围的Int16变量
                        if (lIntValue > 32767)
                        {
                            objValue = (Int16)32767;
                        }
                        else if (lIntValue < -32768)
                        {
                            objValue = (Int16)(-32768);
                        }
                        objValConvert = Convert.ToInt16(objValue);
                    }
                    else if (typConvert == Type.GetType("System.UInt16") ||
                    typConvert == Type.GetType("System.UInt16&") ||
                    typConvert == Type.GetType("System.Nullable`1[System.UInt16]") ||
                    typConvert == Type.GetType("System.Nullable`1[System.UInt16]&"))
                    {
                        //处理超出范围的UInt16变量
                        if (Convert.ToUInt64(objValue) > 65535)
                        {
                            // Only the upper bound is tested for UInt16. Example: Int32 70000
                            // becomes 65535.
                            objValue = (UInt16)65535;
                        }
                        objValConvert = Convert.ToUInt16(objValue);
                    }
                    else if (typConvert == Type.GetType("System.Int32") ||
                        typConvert == Type.GetType("System.Int32&") ||
                        typConvert == Type.GetType("System.Nullable`1[System.Int32]") ||
                        typConvert == Type.GetType("System.Nullable`1[System.Int32]&"))
                    {
                        // Example: Int64 5000000000 exceeds 2147483647 and becomes Int32.MaxValue.
                        // A Double outside the Int64 range makes Convert.ToInt64 throw
                        // OverflowException before the range test is reached.
                        lIntValue64 = Convert.ToInt64(objValue);
                        //处理超出范围的Int32变量
                        if (lIntValue64 > 2147483647)
                        {
                            objValue = (Int32)2147483647;
                        }
                        else if (lIntValue64 < -2147483648)
                        {
                            objValue = (Int32)(-2147483648);
                        }
                        objValConvert = Convert.ToInt32(objValue);
                    }
                    else if (typConvert == Type.GetType("System.UInt32") ||
                        typConvert == Type.GetType("System.UInt32&") ||
                        typConvert == Type.GetType("System.Nullable`1[System.UInt32]") ||
                        typConvert == Type.GetType("System.Nullable`1[System.UInt32]&"))
                    {
                        //处理超出范围的UInt32变量
                        lUIntValue64 = Convert.ToInt64(objValue);
                        // The value was read through Int64, so a negative source is caught by the
                        // lower test. Example: -5 gives 0, and 4294967296 gives 4294967295.
                        if (lUIntValue64 > 4294967295)
                        {
                            objValue = (UInt32)4294967295;
                        }
                        else if (lUIntValue64 < 0)
                        {
                            objValue = (UInt32)0;
                        }
                        objValConvert = Convert.ToUInt32(objValue);
                    }
                    else if (typConvert == Type.GetType("System.Int64") ||
                        typConvert == Type.GetType("System.Int64&") ||
                        typConvert == Type.GetType("System.Nullable`1[System.Int64]") ||
                        typConvert == Type.GetType("System.Nullable`1[System.Int64]&"))
                    {
                        // No range test for Int64. Convert.ToInt64 throws OverflowException for a
                        // value outside its range, such as a UInt64 above Int64.MaxValue or a
                        // Double of 1E+20.
                        objValConvert = Convert.ToInt64(objValue);
                    }
                    else if (typConvert == Type.GetType("System.UInt64") ||
                        typConvert == Type.GetType("System.UInt64&") ||
                        typConvert == Type.GetType("System.Nullable`1[System.UInt64]") ||
                        typConvert == Type.GetType("System.Nullable`1[System.UInt64]&"))
                    {
                        // UInt64 likewise has no range test; Convert.ToUInt64 performs the
                        // conversion directly and its own range rules apply.
                        objValConvert = Convert.ToUInt64(objValue);
                    }
                    else if (typConvert == Type.GetType("System.Single") ||
                        typConvert == Type.GetType("System.Single&") ||
                        typConvert == Type.GetType("System.Nullable`1[System.Single]") ||
                        typConvert == Type.GetType("System.Nullable`1[System.Single]&"))
                    {
                        // 3.4028234663852886E+38 is Single.MaxValue written as a Double. Example:
                        // Double 1E+39 becomes Single.MaxValue rather than an infinite Single.
                        fRealValue = Convert.ToDouble(objValue);
                        //处理超出范围的Single变量
                        if (fRealValue > 3.4028234663852886E+38)
                        {
                            objValue = (Single)3.4028234663852886E+38;
                        }
                        else if (fRealValue < -3.4028234663852886E+38)
                        {
                            objValue = (Single)(-3.4028234663852886E+38);
                        }
                        objValConvert = Convert.ToSingle(objValue);
                    }
                    else if (typConvert == Type.GetType("System.Double") ||
                        typConvert == Type.GetType("System.Double&") ||
                        typConvert == Type.GetType("System.Nullable`1[System.Double]") ||
                        typConvert == Type.GetType("System.Nullable`1[System.Double]&"))
                    {
                        objValConvert = Convert.ToDouble(objValue);
                    }
                    else if (typConvert == Type.GetType("System.Decimal") ||
                        typConvert == Type.GetType("System.Decimal&") ||
                        typConvert == Type.GetType("System.Nullable`1[System.Decimal]") ||
                        typConvert == Type.GetType("System.Nullable`1[System.Decimal]&"))
                    {
                        fRealValue = Convert.ToDouble(objValue);
                        //处理超出范围的Decimal变量
                        if (fRealValue > Convert.ToDouble(Decimal.MaxValue))
                        {
                            objValue = Decimal.MaxValue;
                        }
                        else if (fRealValue < Convert.ToDouble(Decimal.MinValue))
                        {
                            objValue = Decimal.MinValue;
                        }
                        objValConvert = Convert.ToDecimal(objValue);
                    }
                    else
                    {
                        // A target that matched none of the nine numerics, such as Byte or
                        // Boolean, receives the value unconverted.
                        objValConvert = objValue;
                    }
                }
                else
                {
                    // Array targets belong to ConvertToArrayObjectFromArrayObject, so here the
                    // value is returned as given.
                    objValConvert = objValue;
                }
            }
            return objValConvert;
        }
        //转换数组类型
        public static object ConvertToArrayObjectFromArrayObject(object objValue, Type typConvert)
        {

            // Sends the value to the one- or two-dimensional converter according to the source
            // array's rank, and returns null for any other rank. objValue must be a System.Array,
            // otherwise the cast throws InvalidCastException. A null value passes the cast, and
            // reading Rank on it then throws NullReferenceException.
            System.Array arrRuntimeParam = (System.Array)objValue;
            if (arrRuntimeParam.Rank == 1)
            {
                return CArgumentHelper.ConvertToOneArrayObjectFromOneArrayObject(arrRuntimeParam, typConvert);
            }
            else if (arrRuntimeParam.Rank == 2)
            {
                return CArgumentHelper.ConvertToTwoArrayObjectFromTwoArrayObject(arrRuntimeParam, typConvert);
            }
            return null;
        }
        //转换一维数组
        public static object ConvertToOneArrayObjectFromOneArrayObject(System.Array arrSource, Type typConvert)
        {
            // Builds a new zero-based array of the target element type with the source's length.
            // Each element is copied through Convert, with the same range limits
            // ConvertToObjectFromObject applies. typConvert is the parameter type, plain or
            // by-ref. Elements are read with GetValue(i) from 0 upward. Example: object[] {1,
            // 70000} for a short[] parameter gives Int16[] {1, 32767}. A target type not listed
            // returns the source array itself.
            object objValConvert = null;
            Double fRealValue;
            Int64 lIntValue;
            Int64 lIntValue64;
            int iLoop = 0;
            if (typConvert == Type.GetType("System.Int16[]") ||
                typConvert == Type.GetType("System.Int16[]&"))
            {
                Int16[] arrData = new Int16[arrSource.Length];
                for (iLoop = 0; iLoop < arrSource.Length; iLoop++)
                {
                    objValConvert = arrSource.GetValue(iLoop);
                    // Convert.ToInt64 turns a null element into 0 and parses a numeric string
                    // element. An object array holding mixed boxed numbers and strings therefore
                    // still converts element by element.
                    lIntValue = Convert.ToInt64(objValConvert);
                    //处理超出范围的Int16变量
                    if (lIntValue > 32767)
                    {
                        objValConvert = (Int16)32767;
                    }
                    else if (lIntValue < -32768)
                    {
                        objValConvert = (Int16)(-32768);
                    }
                    arrData[iLoop] = Convert.ToInt16(objValConvert);
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.UInt16[]") ||
                typConvert == Type.GetType("System.UInt16[]&"))
            {
                UInt16[] arrData = new UInt16[arrSource.Length];
                for (iLoop = 0; iLoop < arrSource.Length; iLoop++)
                {
                    objValConvert = arrSource.GetValue(iLoop);
                    //处理超出范围的UInt16变量
                    if (Convert.ToUInt64(objValConvert) > 65535)
                    {
                        objValConvert = (UInt16)65535;
                    }
                    arrData[iLoop] = Convert.ToUInt16(objValConvert);
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.Int32[]") ||
                typConvert == Type.GetType("System.Int32[]&"))
            {
                int[] arrData = new int[arrSource.Length];
                for (iLoop = 0; iLoop < arrSource.Length; iLoop++)
                {
                    objValConvert = arrSource.GetValue(iLoop);
                    lIntValue64 = Convert.ToInt64(objValConvert);
                    //处理超出范围的Int32变量
                    if (lIntValue64 > 2147483647)
                    {
                        objValConvert = (Int32)2147483647;
                    }
                    else if (lIntValue64 < -2147483648)
                    {
                        objValConvert = (Int32)(-2147483648);
                    }
                    arrData[iLoop] = Convert.ToInt32(objValConvert);
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.UInt32[]") ||
                typConvert == Type.GetType("System.UInt32[]&"))
            {
                UInt32[] arrData = new UInt32[arrSource.Length];
                for (iLoop = 0; iLoop < arrSource.Length; iLoop++)
                {
                    objValConvert = arrSource.GetValue(iLoop);
                    // The one-dimensional UInt32 case reads the element through UInt64, so only
                    // the upper bound is tested. Example: 5000000000 becomes 4294967295.
                    if (Convert.ToUInt64(objValConvert) > 4294967295)
                    {
                        objValConvert = (UInt32)4294967295;
                    }
                    arrData[iLoop] = Convert.ToUInt32(objValConvert);
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.Int64[]") ||
                typConvert == Type.GetType("System.Int64[]&"))
            {
                Int64[] arrData = new Int64[arrSource.Length];
                for (iLoop = 0; iLoop < arrSource.Length; iLoop++)
                {
                    objValConvert = arrSource.GetValue(iLoop);
                    // Int64, UInt64 and Double elements are converted without a range test, so an
                    // element outside the target range makes Convert throw OverflowException.
                    arrData[iLoop] = Convert.ToInt64(objValConvert);
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.UInt64[]") ||
                typConvert == Type.GetType("System.UInt64[]&"))
            {
                UInt64[] arrData = new UInt64[arrSource.Length];
                for (iLoop = 0; iLoop < arrSource.Length; iLoop++)
                {
                    objValConvert = arrSource.GetValue(iLoop);
                    arrData[iLoop] = Convert.ToUInt64(objValConvert);
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.Single[]") ||
                typConvert == Type.GetType("System.Single[]&"))
            {
                Single[] arrData = new Single[arrSource.Length];
                for (iLoop = 0; iLoop < arrSource.Length; iLoop++)
                {
                    objValConvert = arrSource.GetValue(iLoop);
                    fRealValue = Convert.ToDouble(objValConvert);
                    //处理超出范围的Single变量
                    if (fRealValue > 3.4028234663852886E+38)
                    {
                        objValConvert = (Single)3.4028234663852886E+38;
                    }
                    else if (fRealValue < -3.4028234663852886E+38)
                    {
                        objValConvert = (Single)(-3.4028234663852886E+38);
                    }
                    arrData[iLoop] = Convert.ToSingle(objValConvert);
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.Double[]") ||
                typConvert == Type.GetType("System.Double[]&"))
            {
                Double[] arrData = new Double[arrSource.Length];
                for (iLoop = 0; iLoop < arrSource.Length; iLoop++)
                {
                    objValConvert = arrSource.GetValue(iLoop);
                    arrData[iLoop] = Convert.ToDouble(objValConvert);
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.Decimal[]") ||
                typConvert == Type.GetType("System.Decimal[]&"))
            {
                Decimal[] arrData = new Decimal[arrSource.Length];
                for (iLoop = 0; iLoop < arrSource.Length; iLoop++)
                {
                    objValConvert = arrSource.GetValue(iLoop);
                    fRealValue = Convert.ToDouble(objValConvert);
                    //处理超出范围的Decimal变量
                    if (fRealValue > Convert.ToDouble(Decimal.MaxValue))
                    {
                        objValConvert = Decimal.MaxValue;
                    }
                    else if (fRealValue < Convert.ToDouble(Decimal.MinValue))
                    {
                        objValConvert = Decimal.MinValue;
                    }
                    arrData[iLoop] = Convert.ToDecimal(objValConvert);
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.DateTime[]") ||
                typConvert == Type.GetType("System.DateTime[]&"))
            {
                DateTime[] arrData = new DateTime[arrSource.Length];
                for (iLoop = 0; iLoop < arrSource.Length; iLoop++)
                {
                    // Convert.ToDateTime parses string elements with the current culture and turns
                    // a null element into DateTime.MinValue. The second conversion receives a
                    // DateTime and returns it as is.
                    objValConvert = Convert.ToDateTime(arrSource.GetValue(iLoop));
                    arrData[iLoop] = Convert.ToDateTime(objValConvert);
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.Boolean[]") ||
                typConvert == Type.GetType("System.Boolean[]&"))
            {
                Boolean[] arrData = new Boolean[arrSource.Length];
                for (iLoop = 0; iLoop < arrSource.Length; iLoop++)
                {
                    objValConvert = arrSource.GetValue(iLoop);
                    // Convert.ToBoolean gives true for any non-zero number and parses the strings
                    // True and False in any letter case.
                    arrData[iLoop] = Convert.ToBoolean(objValConvert);
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.Byte[]") ||
                typConvert == Type.GetType("System.Byte[]&"))
            {
                Byte[] arrData = new Byte[arrSource.Length];
                for (iLoop = 0; iLoop < arrSource.Length; iLoop++)
                {
                    objValConvert = arrSource.GetValue(iLoop);
                    // Byte and Char elements have no range test, so an element such as 300 makes
                    // Convert.ToByte throw OverflowException.
                    arrData[iLoop] = Convert.ToByte(objValConvert);
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.Char[]") ||
                typConvert == Type.GetType("System.Char[]&"))
            {
                Char[] arrData = new Char[arrSource.Length];
                for (iLoop = 0; iLoop < arrSource.Length; iLoop++)
                {
                    objValConvert = arrSource.GetValue(iLoop);
                    // Convert.ToChar accepts integral values in the Char range and one-character
                    // strings.
                    arrData[iLoop] = Convert.ToChar(objValConvert);
                }
                objValConvert = arrData;
            }
            else
            {
                // Unlisted element types, for example a string[] target, return the source array
                // unchanged, so the argument keeps its own type.
                objValConvert = arrSource;
            }
            return objValConvert;
        }
        //转换二维数组
        public static object ConvertToTwoArrayObjectFromTwoArrayObject(System.Array arrSource, Type typConvert)
        {
            // Applies the one-dimensional conversions to a rank-2 array. The result has the
            // source's GetLength(0) rows and GetLength(1) columns, and each cell [i, j] is
            // converted into the same position. Example: an object[2,3] source for an int[,]
            // parameter yields Int32[2,3] with each value limited to the Int32 range. Cells are
            // read from index 0 in both dimensions, and unlisted targets return the source
            // unchanged.
            object objValConvert = null;
            Double fRealValue;
            Int64 lIntValue;
            Int64 lIntValue64;
            UInt64 lUIntValue64;
            int iLoop = 0;
            int iLoop1 = 0;
            if (typConvert == Type.GetType("System.Int16[,]") ||
                typConvert == Type.GetType("System.Int16[,]&"))
            {
                Int16[,] arrData = new Int16[arrSource.GetLength(0), arrSource.GetLength(1)];
                for (iLoop1 = 0; iLoop1 < arrSource.GetLength(0); iLoop1++)
                {
                    for (iLoop = 0; iLoop < arrSource.GetLength(1); iLoop++)
                    {
                        // GetValue(iLoop1, iLoop) takes the row first, matching the GetLength(0)
                        // outer loop and the GetLength(1) inner loop.
                        objValConvert = arrSource.GetValue(iLoop1, iLoop);
                        lIntValue = Convert.ToInt64(objValConvert);
                        //处理超出范围的Int16变量
                        if (lIntValue > 32767)
                        {
                            objValConvert = (Int16)32767;
                        }
                        else if (lIntValue < -32768)
                        {
                            objValConvert = (Int16)(-32768);
                        }
                        arrData[iLoop1, iLoop] = Convert.ToInt16(objValConvert);
                    }
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.UInt16[,]") ||
                typConvert == Type.GetType("System.UInt16[,]&"))
            {
                UInt16[,] arrData = new UInt16[arrSource.GetLength(0), arrSource.GetLength(1)];
                for (iLoop1 = 0; iLoop1 < arrSource.GetLength(0); iLoop1++)
                {
                    for (iLoop = 0; iLoop < arrSource.GetLength(1); iLoop++)
                    {
                        objValConvert = arrSource.GetValue(iLoop1, iLoop);
                        //处理超出范围的UInt16变量
                        if (Convert.ToUInt64(objValConvert) > 65535)
                        {
                            objValConvert = (UInt16)65535;
                        }
                        arrData[iLoop1, iLoop] = Convert.ToUInt16(objValConvert);
                    }
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.Int32[,]") ||
                typConvert == Type.GetType("System.Int32[,]&"))
            {
                Int32[,] arrData = new Int32[arrSource.GetLength(0), arrSource.GetLength(1)];
                for (iLoop1 = 0; iLoop1 < arrSource.GetLength(0); iLoop1++)
                {
                    for (iLoop = 0; iLoop < arrSource.GetLength(1); iLoop++)
                    {
                        objValConvert = arrSource.GetValue(iLoop1, iLoop);
                        lIntValue64 = Convert.ToInt64(objValConvert);
                        //处理超出范围的Int32变量
                        if (lIntValue64 > 2147483647)
                        {
                            objValConvert = (Int32)2147483647;
                        }
                        else if (lIntValue64 < -2147483648)
                        {
                            objValConvert = (Int32)(-2147483648);
                        }
                        arrData[iLoop1, iLoop] = Convert.ToInt32(objValConvert);
                    }
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.UInt32[,]") ||
                typConvert == Type.GetType("System.UInt32[,]&"))
            {
                UInt32[,] arrData = new UInt32[arrSource.GetLength(0), arrSource.GetLength(1)];
                for (iLoop1 = 0; iLoop1 < arrSource.GetLength(0); iLoop1++)
                {
                    for (iLoop = 0; iLoop < arrSource.GetLength(1); iLoop++)
                    {
                        objValConvert = arrSource.GetValue(iLoop1, iLoop);
                        // Unlike the scalar path, this UInt32 branch reads the cell as UInt64, so
                        // the only range test is the upper bound.
                        lUIntValue64 = Convert.ToUInt64(objValConvert);
                        //处理超出范围的UInt32变量
                        if (lUIntValue64 > 4294967295)
                        {
                            objValConvert = (UInt32)4294967295;
                        }
                        arrData[iLoop1, iLoop] = Convert.ToUInt32(objValConvert);
                    }
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.Int64[,]") ||
                typConvert == Type.GetType("System.Int64[,]&"))
            {
                Int64[,] arrData = new Int64[arrSource.GetLength(0), arrSource.GetLength(1)];
                for (iLoop1 = 0; iLoop1 < arrSource.GetLength(0); iLoop1++)
                {
                    for (iLoop = 0; iLoop < arrSource.GetLength(1); iLoop++)
                    {
                        objValConvert = arrSource.GetValue(iLoop1, iLoop);
                        arrData[iLoop1, iLoop] = Convert.ToInt64(objValConvert);
                    }
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.UInt64[,]") ||
                typConvert == Type.GetType("System.UInt64[,]&"))
            {
                UInt64[,] arrData = new UInt64[arrSource.GetLength(0), arrSource.GetLength(1)];
                for (iLoop1 = 0; iLoop1 < arrSource.GetLength(0); iLoop1++)
                {
                    for (iLoop = 0; iLoop < arrSource.GetLength(1); iLoop++)
                    {
                        objValConvert = arrSource.GetValue(iLoop1, iLoop);
                        arrData[iLoop1, iLoop] = Convert.ToUInt64(objValConvert);
                    }
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.Single[,]") ||
                typConvert == Type.GetType("System.Single[,]&"))
            {
                Single[,] arrData = new Single[arrSource.GetLength(0), arrSource.GetLength(1)];
                for (iLoop1 = 0; iLoop1 < arrSource.GetLength(0); iLoop1++)
                {
                    for (iLoop = 0; iLoop < arrSource.GetLength(1); iLoop++)
                    {
                        objValConvert = arrSource.GetValue(iLoop1, iLoop);
                        fRealValue = Convert.ToDouble(objValConvert);
                        //处理超出范围的Single变量
                        if (fRealValue > 3.4028234663852886E+38)
                        {
                            objValConvert = (Single)3.4028234663852886E+38;
                        }
                        else if (fRealValue < -3.4028234663852886E+38)
                        {
                            objValConvert = (Single)(-3.4028234663852886E+38);
                        }
                        arrData[iLoop1, iLoop] = Convert.ToSingle(objValConvert);
                    }
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.Double[,]") ||
                typConvert == Type.GetType("System.Double[,]&"))
            {
                Double[,] arrData = new Double[arrSource.GetLength(0), arrSource.GetLength(1)];
                for (iLoop1 = 0; iLoop1 < arrSource.GetLength(0); iLoop1++)
                {
                    for (iLoop = 0; iLoop < arrSource.GetLength(1); iLoop++)
                    {
                        objValConvert = arrSource.GetValue(iLoop1, iLoop);
                        arrData[iLoop1, iLoop] = Convert.ToDouble(objValConvert);
                    }
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.Decimal[,]") ||
                typConvert == Type.GetType("System.Decimal[,]&"))
            {
                Decimal[,] arrData = new Decimal[arrSource.GetLength(0), arrSource.GetLength(1)];
                for (iLoop1 = 0; iLoop1 < arrSource.GetLength(0); iLoop1++)
                {
                    for (iLoop = 0; iLoop < arrSource.GetLength(1); iLoop++)
                    {
                        objValConvert = arrSource.GetValue(iLoop1, iLoop);
                        fRealValue = Convert.ToDouble(objValConvert);
                        //处理超出范围的Decimal变量
                        if (fRealValue > Convert.ToDouble(Decimal.MaxValue))
                        {
                            objValConvert = Decimal.MaxValue;
                        }
                        else if (fRealValue < Convert.ToDouble(Decimal.MinValue))
                        {
                            objValConvert = Decimal.MinValue;
                        }
                        arrData[iLoop1, iLoop] = Convert.ToDecimal(objValConvert);
                    }
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.DateTime[,]") ||
                typConvert == Type.GetType("System.DateTime[,]&"))
            {
                DateTime[,] arrData = new DateTime[arrSource.GetLength(0), arrSource.GetLength(1)];
                for (iLoop1 = 0; iLoop1 < arrSource.GetLength(0); iLoop1++)
                {
                    for (iLoop = 0; iLoop < arrSource.GetLength(1); iLoop++)
                    {
                        objValConvert = Convert.ToDateTime(arrSource.GetValue(iLoop1, iLoop));
                        // The same DateTime rules as the one-dimensional case apply: strings are
                        // parsed with the current culture, and a null cell becomes
                        // DateTime.MinValue.
                        arrData[iLoop1, iLoop] = Convert.ToDateTime(objValConvert);
                    }
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.Boolean[,]") ||
                typConvert == Type.GetType("System.Boolean[,]&"))
            {
                Boolean[,] arrData = new Boolean[arrSource.GetLength(0), arrSource.GetLength(1)];
                for (iLoop1 = 0; iLoop1 < arrSource.GetLength(0); iLoop1++)
                {
                    for (iLoop = 0; iLoop < arrSource.GetLength(1); iLoop++)
                    {
                        objValConvert = arrSource.GetValue(iLoop1, iLoop);
                        arrData[iLoop1, iLoop] = Convert.ToBoolean(objValConvert);
                    }
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.Byte[,]") ||
                typConvert == Type.GetType("System.Byte[,]&"))
            {
                Byte[,] arrData = new Byte[arrSource.GetLength(0), arrSource.GetLength(1)];
                for (iLoop1 = 0; iLoop1 < arrSource.GetLength(0); iLoop1++)
                {
                    for (iLoop = 0; iLoop < arrSource.GetLength(1); iLoop++)
                    {
                        objValConvert = arrSource.GetValue(iLoop1, iLoop);
                        arrData[iLoop1, iLoop] = Convert.ToByte(objValConvert);
                    }
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.Char[,]") ||
                typConvert == Type.GetType("System.Char[,]&"))
            {
                Char[,] arrData = new Char[arrSource.GetLength(0), arrSource.GetLength(1)];
                for (iLoop1 = 0; iLoop1 < arrSource.GetLength(0); iLoop1++)
                {
                    for (iLoop = 0; iLoop < arrSource.GetLength(1); iLoop++)
                    {
                        objValConvert = arrSource.GetValue(iLoop1, iLoop);
                        arrData[iLoop1, iLoop] = Convert.ToChar(objValConvert);
                    }
                }
                objValConvert = arrData;
            }
            else
            {
                objValConvert = arrSource;
            }
            return objValConvert;
        }

        //转换数组类型
        public static object ConvertToNullableArrayObjectFromArrayObject(object objValue, Type typConvert)
        {

            // Rank dispatcher for conversions into arrays of Nullable elements; ranks other than 1
            // and 2 give null. The helpers it calls list only plain Nullable array types, without
            // a trailing &. A by-ref target type therefore reaches their final branch and gets the
            // source array back.
            System.Array arrRuntimeParam = (System.Array)objValue;
            if (arrRuntimeParam.Rank == 1)
            {
                return ConvertToOneNullableArrayObjectFromOneArrayObject(arrRuntimeParam, typConvert);
            }
            else if (arrRuntimeParam.Rank == 2)
            {
                return ConvertToTwoNullableArrayObjectFromTwoArrayObject(arrRuntimeParam, typConvert);
            }
            return null;
        }

        //转换一维数组
        public static object ConvertToOneNullableArrayObjectFromOneArrayObject(System.Array arrSource, Type typConvert)
        {
            // Copies a one-dimensional array into a new Nullable<T>[] when typConvert is exactly
            // one of the listed types. Each element is unboxed with a direct cast, which requires
            // the element to be boxed as exactly T. An Int32 element for a Nullable<Int16> target
            // throws InvalidCastException, and a null element throws NullReferenceException. No
            // range test or Convert step is applied. Example: object[] {1, 2} with Int32 elements
            // for an int?[] target gives {1, 2}.
            object objValConvert = null;
            int iLoop = 0;
            if (typConvert == Type.GetType("System.Nullable`1[System.Int16][]"))
            {
                Nullable<Int16>[] arrData = new Nullable<Int16>[arrSource.Length];
                for (iLoop = 0; iLoop < arrSource.Length; iLoop++)
                {
                    arrData[iLoop] = (Int16)arrSource.GetValue(iLoop);
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.Nullable`1[System.UInt16][]"))
            {
                Nullable<UInt16>[] arrData = new Nullable<UInt16>[arrSource.Length];
                for (iLoop = 0; iLoop < arrSource.Length; iLoop++)
                {
                    arrData[iLoop] = (UInt16)arrSource.GetValue(iLoop);
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.Nullable`1[System.Int32][]"))
            {
                Nullable<Int32>[] arrData = new Nullable<Int32>[arrSource.Length];
                for (iLoop = 0; iLoop < arrSource.Length; iLoop++)
                {
                    arrData[iLoop] = (Int32)arrSource.GetValue(iLoop);
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.Nullable`1[System.UInt32][]"))
            {
                Nullable<UInt32>[] arrData = new Nullable<UInt32>[arrSource.Length];
                for (iLoop = 0; iLoop < arrSource.Length; iLoop++)
                {
                    arrData[iLoop] = (UInt32)arrSource.GetValue(iLoop);
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.Nullable`1[System.Int64][]"))
            {
                Nullable<Int64>[] arrData = new Nullable<Int64>[arrSource.Length];
                for (iLoop = 0; iLoop < arrSource.Length; iLoop++)
                {
                    arrData[iLoop] = (Int64)arrSource.GetValue(iLoop);
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.Nullable`1[System.UInt64][]"))
            {
                Nullable<UInt64>[] arrData = new Nullable<UInt64>[arrSource.Length];
                for (iLoop = 0; iLoop < arrSource.Length; iLoop++)
                {
                    arrData[iLoop] = (UInt64)arrSource.GetValue(iLoop);
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.Nullable`1[System.Single][]"))
            {
                Nullable<Single>[] arrData = new Nullable<Single>[arrSource.Length];
                for (iLoop = 0; iLoop < arrSource.Length; iLoop++)
                {
                    arrData[iLoop] = (Single)arrSource.GetValue(iLoop);
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.Nullable`1[System.Double][]"))
            {
                Nullable<Double>[] arrData = new Nullable<Double>[arrSource.Length];
                for (iLoop = 0; iLoop < arrSource.Length; iLoop++)
                {
                    arrData[iLoop] = (Double)arrSource.GetValue(iLoop);
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.Nullable`1[System.Decimal][]"))
            {
                Nullable<Decimal>[] arrData = new Nullable<Decimal>[arrSource.Length];
                for (iLoop = 0; iLoop < arrSource.Length; iLoop++)
                {
                    arrData[iLoop] = (Decimal)arrSource.GetValue(iLoop);
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.Nullable`1[System.DateTime][]"))
            {
                Nullable<DateTime>[] arrData = new Nullable<DateTime>[arrSource.Length];
                for (iLoop = 0; iLoop < arrSource.Length; iLoop++)
                {
                    // A DateTime element must already be a boxed DateTime here; strings are not
                    // parsed, unlike in the Convert-based copy.
                    arrData[iLoop] = (DateTime)arrSource.GetValue(iLoop);
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.Nullable`1[System.Boolean][]"))
            {
                Nullable<Boolean>[] arrData = new Nullable<Boolean>[arrSource.Length];
                for (iLoop = 0; iLoop < arrSource.Length; iLoop++)
                {
                    arrData[iLoop] = (Boolean)arrSource.GetValue(iLoop);
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.Nullable`1[System.Byte][]"))
            {
                Nullable<Byte>[] arrData = new Nullable<Byte>[arrSource.Length];
                for (iLoop = 0; iLoop < arrSource.Length; iLoop++)
                {
                    arrData[iLoop] = (Byte)arrSource.GetValue(iLoop);
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.Nullable`1[System.Char][]"))
            {
                Nullable<Char>[] arrData = new Nullable<Char>[arrSource.Length];
                for (iLoop = 0; iLoop < arrSource.Length; iLoop++)
                {
                    arrData[iLoop] = (Char)arrSource.GetValue(iLoop);
                }
                objValConvert = arrData;
            }
            else
            {
                objValConvert = arrSource;
            }
            return objValConvert;
        }

        //转换二维数组
        public static object ConvertToTwoNullableArrayObjectFromTwoArrayObject(System.Array arrSource, Type typConvert)
        {
            // Two-dimensional form of the Nullable copy. The new array takes the source's
            // GetLength(0) by GetLength(1) shape, cell [i, j] maps to [i, j], and every cell
            // follows the same exact-type unboxing rule.
            object objValConvert = null;
            int iLoop = 0;
            int iLoop1 = 0;
            if (typConvert == Type.GetType("System.Nullable`1[System.Int16][,]"))
            {
                Nullable<Int16>[,] arrData = new Nullable<Int16>[arrSource.GetLength(0), arrSource.GetLength(1)];
                for (iLoop = 0; iLoop < arrSource.GetLength(0); iLoop++)
                {
                    for (iLoop1 = 0; iLoop1 < arrSource.GetLength(1); iLoop1++)
                    {
                        arrData[iLoop, iLoop1] = (Int16)arrSource.GetValue(iLoop, iLoop1);
                    }
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.Nullable`1[System.UInt16][,]"))
            {
                Nullable<UInt16>[,] arrData = new Nullable<UInt16>[arrSource.GetLength(0), arrSource.GetLength(1)];
                for (iLoop = 0; iLoop < arrSource.GetLength(0); iLoop++)
                {
                    for (iLoop1 = 0; iLoop1 < arrSource.GetLength(1); iLoop1++)
                    {
                        arrData[iLoop, iLoop1] = (UInt16)arrSource.GetValue(iLoop, iLoop1);
                    }
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.Nullable`1[System.Int32][,]"))
            {
                Nullable<Int32>[,] arrData = new Nullable<Int32>[arrSource.GetLength(0), arrSource.GetLength(1)];
                for (iLoop = 0; iLoop < arrSource.GetLength(0); iLoop++)
                {
                    for (iLoop1 = 0; iLoop1 < arrSource.GetLength(1); iLoop1++)
                    {
                        arrData[iLoop, iLoop1] = (Int32)arrSource.GetValue(iLoop, iLoop1);
                    }
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.Nullable`1[System.UInt32][,]"))
            {
                Nullable<UInt32>[,] arrData = new Nullable<UInt32>[arrSource.GetLength(0), arrSource.GetLength(1)];
                for (iLoop = 0; iLoop < arrSource.GetLength(0); iLoop++)
                {
                    for (iLoop1 = 0; iLoop1 < arrSource.GetLength(1); iLoop1++)
                    {
                        arrData[iLoop, iLoop1] = (UInt32)arrSource.GetValue(iLoop, iLoop1);
                    }
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.Nullable`1[System.Int64][,]"))
            {
                Nullable<Int64>[,] arrData = new Nullable<Int64>[arrSource.GetLength(0), arrSource.GetLength(1)];
                for (iLoop = 0; iLoop < arrSource.GetLength(0); iLoop++)
                {
                    for (iLoop1 = 0; iLoop1 < arrSource.GetLength(1); iLoop1++)
                    {
                        arrData[iLoop, iLoop1] = (Int64)arrSource.GetValue(iLoop, iLoop1);
                    }
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.Nullable`1[System.UInt64][,]"))
            {
                Nullable<UInt64>[,] arrData = new Nullable<UInt64>[arrSource.GetLength(0), arrSource.GetLength(1)];
                for (iLoop = 0; iLoop < arrSource.GetLength(0); iLoop++)
                {
                    for (iLoop1 = 0; iLoop1 < arrSource.GetLength(1); iLoop1++)
                    {
                        arrData[iLoop, iLoop1] = (UInt64)arrSource.GetValue(iLoop, iLoop1);
                    }
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.Nullable`1[System.Single][,]"))
            {
                Nullable<Single>[,] arrData = new Nullable<Single>[arrSource.GetLength(0), arrSource.GetLength(1)];
                for (iLoop = 0; iLoop < arrSource.GetLength(0); iLoop++)
                {
                    for (iLoop1 = 0; iLoop1 < arrSource.GetLength(1); iLoop1++)
                    {
                        arrData[iLoop, iLoop1] = (Single)arrSource.GetValue(iLoop, iLoop1);
                    }
                }
                objValConvert = arrData;

            }
            else if (typConvert == Type.GetType("System.Nullable`1[System.Double][,]"))
            {
                Nullable<Double>[,] arrData = new Nullable<Double>[arrSource.GetLength(0), arrSource.GetLength(1)];
                for (iLoop = 0; iLoop < arrSource.GetLength(0); iLoop++)
                {
                    for (iLoop1 = 0; iLoop1 < arrSource.GetLength(1); iLoop1++)
                    {
                        arrData[iLoop, iLoop1] = (Double)arrSource.GetValue(iLoop, iLoop1);
                    }
                }
                objValConvert = arrData;

            }
            else if (typConvert == Type.GetType("System.Nullable`1[System.Decimal][,]"))
            {
                Nullable<Decimal>[,] arrData = new Nullable<Decimal>[arrSource.GetLength(0), arrSource.GetLength(1)];
                for (iLoop = 0; iLoop < arrSource.GetLength(0); iLoop++)
                {
                    for (iLoop1 = 0; iLoop1 < arrSource.GetLength(1); iLoop1++)
                    {
                        arrData[iLoop, iLoop1] = (Decimal)arrSource.GetValue(iLoop, iLoop1);
                    }
                }
                objValConvert = arrData;

            }
            else if (typConvert == Type.GetType("System.Nullable`1[System.DateTime][,]"))
            {
                Nullable<DateTime>[,] arrData = new Nullable<DateTime>[arrSource.GetLength(0), arrSource.GetLength(1)];
                for (iLoop = 0; iLoop < arrSource.GetLength(0); iLoop++)
                {
                    for (iLoop1 = 0; iLoop1 < arrSource.GetLength(1); iLoop1++)
                    {
                        arrData[iLoop, iLoop1] = (DateTime)arrSource.GetValue(iLoop, iLoop1);
                    }
                }
                objValConvert = arrData;

            }
            else if (typConvert == Type.GetType("System.Nullable`1[System.Boolean][,]"))
            {
                Nullable<Boolean>[,] arrData = new Nullable<Boolean>[arrSource.GetLength(0), arrSource.GetLength(1)];
                for (iLoop = 0; iLoop < arrSource.GetLength(0); iLoop++)
                {
                    for (iLoop1 = 0; iLoop1 < arrSource.GetLength(1); iLoop1++)
                    {
                        arrData[iLoop, iLoop1] = (Boolean)arrSource.GetValue(iLoop, iLoop1);
                    }
                }
                objValConvert = arrData;

            }
            else if (typConvert == Type.GetType("System.Nullable`1[System.Byte][,]"))
            {
                Nullable<Byte>[,] arrData = new Nullable<Byte>[arrSource.GetLength(0), arrSource.GetLength(1)];
                for (iLoop = 0; iLoop < arrSource.GetLength(0); iLoop++)
                {
                    for (iLoop1 = 0; iLoop1 < arrSource.GetLength(1); iLoop1++)
                    {
                        arrData[iLoop, iLoop1] = (Byte)arrSource.GetValue(iLoop, iLoop1);
                    }
                }
                objValConvert = arrData;
            }
            else if (typConvert == Type.GetType("System.Nullable`1[System.Char][,]"))
            {
                Nullable<Char>[,] arrData = new Nullable<char>[arrSource.GetLength(0), arrSource.GetLength(1)];
                for (iLoop = 0; iLoop < arrSource.GetLength(0); iLoop++)
                {
                    for (iLoop1 = 0; iLoop1 < arrSource.GetLength(1); iLoop1++)
                    {
                        arrData[iLoop, iLoop1] = (Char)arrSource.GetValue(iLoop, iLoop1);
                    }
                }
                objValConvert = arrData;
            }
            else
            {
                objValConvert = arrSource;
            }
            return objValConvert;
        }
        //转换枚举类型
        public static object ConvertToEnumFromInt32(object objValue, Type typConvert)
        {
            // Builds a value of the parameter's enum type from an integral value, stripping by-ref
            // first so ref and out enum parameters work. Enum.ToObject also accepts values that no
            // declared member has. Example: 2 for an enum whose members are 0 and 1 gives the enum
            // value 2. A null input returns null, and a non-integral value such as a string or
            // Double makes Enum.ToObject throw ArgumentException.
            object objVal = null;
            Type typData = typConvert;
            if (objValue != null)
            {
                if (typConvert.IsByRef == true)
                {
                    typData = typConvert.GetElementType();
                }
                objVal = Enum.ToObject(typData, objValue);
            }
            return objVal;
        }
    }
}
