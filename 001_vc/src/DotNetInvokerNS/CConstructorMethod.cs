/*
 * Chooses and invokes a public constructor of a type for an argument list that arrives through a
 * native pointer. Invoke converts the list to an object array, tries ExactLookUpMethod and then
 * FuzzyLookUpMethod. These differ only in the flag passed to CArgumentHelper.ArguemntListIsMatch
 * (1 versus 0) and in a fuzzy adjustment of the arguments. If neither lookup matches, Invoke
 * returns null instead of throwing.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;


namespace DotNetInvokerNS
{
    public class CConstructorMethod : IDisposable
    {
        private Type m_typClass;
        private ConstructorInfo[] m_arrAllConstructors;

        public CConstructorMethod(Type typClass)
        {
            this.m_typClass = typClass;
            this.m_arrAllConstructors = null;
            if (typClass != null)
            {
                // GetConstructors returns only public instance constructors, so non-public
                // constructors are never candidates.
                this.m_arrAllConstructors = typClass.GetConstructors();
            }
        }

        public unsafe object Invoke(DotNetNS.IPBArgumentList* pInArgList)
        {
            object oInstance = null;
            object[] arrParam = CCSArgumentList.FromPBArgumentList(pInArgList).ToArray();

            // The array is passed by ref because the lookups may replace it with an adjusted or
            // default-padded array, and ctorInfo.Invoke must receive that final array.
            ConstructorInfo ctorInfo = this.ExactLookUpMethod(ref arrParam);
            if (ctorInfo == null)
            {
                ctorInfo = this.FuzzyLookUpMethod(ref arrParam);
            }

            if (ctorInfo != null)
            {
                oInstance = ctorInfo.Invoke(arrParam);
            }

            return oInstance;
        }

        public ConstructorInfo ExactLookUpMethod(ref object[] arrParam)
        {
            ConstructorInfo ctorFound = null;

            foreach (ConstructorInfo ctorInfo in this.m_arrAllConstructors)
            {
                ParameterInfo[] arrParamInfo = ctorInfo.GetParameters();
                if (CArgumentHelper.ArguemntListIsMatch(arrParamInfo, arrParam, 1) == 0)
                {
                    continue;
                }

                // A matching constructor whose parameter count equals the argument count wins at
                // once. Otherwise the first match is kept: with two arguments, a matching
                // three-parameter constructor is held until a two-parameter match appears.
                if (arrParamInfo.Length == arrParam.Length)
                {
                    ctorFound = ctorInfo;
                    break;
                }

                if (ctorFound == null)
                {
                    ctorFound = ctorInfo;
                }
            }

            if (ctorFound != null)
            {
                ParameterInfo[] arrFoundParamInfo = ctorFound.GetParameters();
                // Default values are added only when the chosen constructor takes more parameters
                // than were supplied.
                if (arrFoundParamInfo.Length > arrParam.Length)
                {
                    CArgumentHelper.DealDefaultArgumentList(arrFoundParamInfo, ref arrParam);
                }
            }

            return ctorFound;
        }

        public ConstructorInfo FuzzyLookUpMethod(ref object[] arrParam)
        {
            ConstructorInfo ctorFound = null;

            foreach (ConstructorInfo ctorInfo in this.m_arrAllConstructors)
            {
                ParameterInfo[] arrParamInfo = ctorInfo.GetParameters();
                if (CArgumentHelper.ArguemntListIsMatch(arrParamInfo, arrParam, 0) == 0)
                {
                    continue;
                }

                if (arrParamInfo.Length == arrParam.Length)
                {
                    ctorFound = ctorInfo;
                    break;
                }

                if (ctorFound == null)
                {
                    ctorFound = ctorInfo;
                }
            }

            if (ctorFound != null)
            {
                ParameterInfo[] arrFoundParamInfo = ctorFound.GetParameters();
                // Unlike ExactLookUpMethod, this lookup passes the arguments through
                // DealFuzzyArgumentList before the parameter count is compared for defaults.
                CArgumentHelper.DealFuzzyArgumentList(arrFoundParamInfo, ref arrParam);
                if (arrFoundParamInfo.Length > arrParam.Length)
                {
                    CArgumentHelper.DealDefaultArgumentList(arrFoundParamInfo, ref arrParam);
                }
            }

            return ctorFound;
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
