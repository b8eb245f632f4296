namespace BeasBusiness.Models.MaterialRequirement
{
    /// <summary>
    /// Material-requirement status: the material is either OK or not OK.
    /// </summary>
    public enum MaterialStatus
    {
        /// <summary>The material is OK.</summary>
        Ok = 0,

        /// <summary>The material is not OK.</summary>
        NotOk = 1
    }
}
