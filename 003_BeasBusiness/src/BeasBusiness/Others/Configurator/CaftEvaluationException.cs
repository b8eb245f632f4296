namespace BeasBusiness.Others.Configurator;

// Thrown when a formula fails: a syntax error, an unknown function, a broken number, a division by zero,
// or an item-master column the evaluator cannot read.
public class CaftEvaluationException : Exception
{
    /// <summary>
    /// The message is meant to be shown to the user as the reason the formula failed.
    /// </summary>
    public CaftEvaluationException(string message) : base(message)
    {
    }
}
