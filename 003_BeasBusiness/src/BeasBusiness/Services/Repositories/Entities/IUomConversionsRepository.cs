using System.Linq;
using System.Threading.Tasks;
using BeasBusiness.Models.UnitOfMeasure.UomConversion;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// Conversion rows are keyed by the ordered pair of from and to UoM codes, so A to B and B to A
    /// are separate rows.
    /// </summary>
    public interface IUomConversionsRepository
    {
        /// <summary>
        /// Returns a composable query over all conversion rows.
        /// </summary>
        IQueryable<UomConversionDto> Get();

        /// <summary>
        /// <paramref name="applyToInverse"/> also writes the reversed pair
        /// (to -&gt; from).
        /// </summary>
        Task<UomConversionSaveResult> CreateAsync(UomConversionDto dto, bool applyToInverse, string currentUser);

        /// <summary>
        /// The pair in the arguments identifies the row; applyToInverse also updates the reversed
        /// pair.
        /// </summary>
        Task<UomConversionSaveResult> UpdateAsync(string fromUomCode, string toUomCode, UomConversionDto dto, bool applyToInverse, string currentUser);

        /// <summary>
        /// <paramref name="deleteInverse"/> also removes the reversed pair
        /// (to -&gt; from).
        /// </summary>
        Task<string> DeleteAsync(string fromUomCode, string toUomCode, bool deleteInverse);

        /// <summary>
        /// Checks a formula's syntax without evaluating it or saving anything.
        /// </summary>
        UomConversionFormulaCheck CheckFormula(string formula);

        /// <summary>
        /// Evaluates a conversion for given inputs and does not persist anything.
        /// </summary>
        UomConversionEvaluateResult Evaluate(UomConversionEvaluateRequest request);
    }
}
