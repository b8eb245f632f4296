using DotNetNS;

namespace DotNetInvokerNS
{
    /// <summary>
    /// Argument lists between the host's IPBArgumentList and the invoker's ICSArgumentList, one value at a time
    /// through CCSValue.FromPBValue/ToPBValue.
    /// </summary>
    internal static unsafe class PBArgumentListConverter
    {
        /// <summary>
        /// A null host list gives an empty list.
        /// </summary>
        public static ICSArgumentList ToCSArgumentList(IPBArgumentList* pPBValueList)
        {
            ICSArgumentList csValueList = new CCSArgumentList();
            for (int i = 0; null != pPBValueList && i < pPBValueList->Count; i++)
            {
                csValueList.AddArgument(CCSValue.FromPBValue(pPBValueList->Items[i]));
            }
            return csValueList;
        }

        public static IPBArgumentList* ToPBArgumentList(ICSArgumentList csValueList)
        {
            System.IntPtr[] arrValues = new System.IntPtr[csValueList.GetCount()];
            for (uint i = 0; i < arrValues.Length; i++)
            {
                arrValues[i] = (System.IntPtr)CCSValue.ToPBValue(csValueList.GetArgument(i));
            }
            return IPBArgumentList.Create(arrValues);
        }
    }
}
