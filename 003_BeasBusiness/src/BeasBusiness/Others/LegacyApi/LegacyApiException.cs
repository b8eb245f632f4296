namespace BeasBusiness.Others.LegacyApi
{
    /// <summary>
    /// A Legacy API request that did not succeed.
    /// </summary>
    public class LegacyApiException : Exception
    {
        /// <summary>
        /// Used where there is no underlying exception to chain.
        /// </summary>
        public LegacyApiException(string message)
            : base(message)
        {
        }

        public LegacyApiException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
