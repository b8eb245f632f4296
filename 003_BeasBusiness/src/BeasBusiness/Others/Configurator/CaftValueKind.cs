namespace BeasBusiness.Others.Configurator
{
    /// <summary>
    /// The kind of a configurator value.
    /// </summary>
    internal enum CaftValueKind
    {
        /// <summary>
        /// Decides how a configurator value is parsed and compared.
        /// </summary>
        Text,
        Number,
        Boolean
    }
}
