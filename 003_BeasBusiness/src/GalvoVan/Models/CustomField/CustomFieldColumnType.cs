namespace BeasBusiness.Models.CustomField
{
    /// <summary>
    /// Native persisted representation of a catalogue column type.
    /// </summary>
    /// <param name="NativeType">Provider persisted type, for example nvarchar or nvarchar(max).</param>
    /// <param name="MaxLength">Maximum character length for string columns.</param>
    public readonly record struct CustomFieldColumnType(string NativeType, int? MaxLength)
    {
    }
}
