namespace BeasBusiness.Models.UnitOfMeasure.UomConversion
{
    /// <summary>
    /// What happened to the inverse conversion when a conversion was created.
    /// </summary>
    public static class UomConversionInverseOutcome
    {
        /// <summary>Nothing was changed.</summary>
        public const string None = "None";

        /// <summary>The inverse was created.</summary>
        public const string Created = "Created";

        /// <summary>The existing inverse was updated.</summary>
        public const string Updated = "Updated";

        /// <summary>The existing inverse was removed.</summary>
        public const string Deleted = "Deleted";

        /// <summary>The existing inverse was kept as user defined.</summary>
        public const string Customized = "Customized";
    }
}
