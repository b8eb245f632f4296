namespace BeasBusiness.Others.UnitsOfMeasure;

/// <summary>A reason a formula failed, with where in the formula text it happened.</summary>
/// <param name="Message">What the user needs to know.</param>
/// <param name="Position">The position in the formula text the error refers to.</param>
internal sealed record ConversionFormulaError(string Message, int Position);
