namespace BeasBusiness.Models.Maintenance.MaintenancePlan
{
    /// <summary>
    /// Create modes of a maintenance plan for derived objects.
    /// Values: 0 = never, 1 = manual, 2 = automatic.
    /// </summary>
    internal static class MaintenancePlanCreateModes
    {
        /// <summary>Never create the derived object.</summary>
        public const int No = 0;

        /// <summary>Create the derived object manually.</summary>
        public const int Manual = 1;

        /// <summary>Create the derived object automatically.</summary>
        public const int Automatic = 2;
    }
}
