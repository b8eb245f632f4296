namespace BeasBusiness.Others.Exceptions
{
    /// <summary>
    /// The rule a field value violated.
    /// </summary>
    public enum FieldRule
    {
        /// <summary>
        /// Names the kind of field rule a value broke, for use in error responses.
        /// </summary>
        Required,
        MaxLength,
        Range,
        ReferenceNotFound,
        AlreadyUsed
    }
}
