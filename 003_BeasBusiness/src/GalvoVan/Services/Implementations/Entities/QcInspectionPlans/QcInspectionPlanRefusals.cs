/*
 * Builds the validation errors used by the QC inspection plan services. Each is a
 * LocalizedValidationException carrying a prefixed message key, an English message and, for some,
 * named parameters. The factories only create the exception, and callers throw it, as in "throw
 * QcInspectionPlanRefusals.ParallelPlanIsItself()".
 */
using BeasBusiness.Others.Exceptions;

namespace BeasBusiness.Services.Implementations.Entities.QcInspectionPlans;

internal static class QcInspectionPlanRefusals
{
    /// <summary>
    /// Refusal puts this in front of every key, so "PARALLEL_PLAN_IS_ITSELF" becomes
    /// "QC_INSPECTION_PLANS.PARALLEL_PLAN_IS_ITSELF".
    /// </summary>
    private const string Prefix = "QC_INSPECTION_PLANS.";

    /// <summary>
    /// The plan code goes both into the English text and into the parameters under "plan".
    /// </summary>
    public static LocalizedValidationException ParallelPlanAlreadyLinked(string plan)
    {
        return Refusal("PARALLEL_PLAN_ALREADY_LINKED", $"Plan '{plan}' is already linked as a parallel plan.",
            new Dictionary<string, object?> { ["plan"] = plan });
    }

    public static LocalizedValidationException ParallelPlanIsItself()
    {
        return Refusal("PARALLEL_PLAN_IS_ITSELF", "A plan cannot be its own parallel plan.");
    }

    public static LocalizedValidationException ParallelPlanNotFound(string plan)
    {
        return Refusal("PARALLEL_PLAN_NOT_FOUND", $"Parallel plan '{plan}' does not exist.",
            new Dictionary<string, object?> { ["plan"] = plan });
    }

    public static LocalizedValidationException ValidToBeforeValidFrom()
    {
        return Refusal("VALID_TO_BEFORE_VALID_FROM", "The valid-to date cannot be earlier than the valid-from date.");
    }

    public static LocalizedValidationException TextPositionHasLimits()
    {
        return Refusal("TEXT_POSITION_HAS_LIMITS",
            "Target, minimum and maximum values do not apply to text positions.");
    }

    /// <summary>
    /// Interpolating the decimal uses the current culture, so the English text may show "2,5" or
    /// "2.5"; the parameter keeps the decimal value itself.
    /// </summary>
    public static LocalizedValidationException SamplingRowExists(decimal fromQuantity)
    {
        return Refusal("SAMPLING_ROW_EXISTS",
            $"A sampling row for the from-quantity '{fromQuantity}' already exists.",
            new Dictionary<string, object?> { ["quantity"] = fromQuantity });
    }

    public static LocalizedValidationException FromQuantityNegative()
    {
        return Refusal("FROM_QUANTITY_NEGATIVE", "The from-quantity must be 0 or greater.");
    }

    /// <summary>
    /// Both the rejected type and the allowed fixed-type code are passed as parameters, under
    /// "type" and "fixed"; the blank option appears only in the text.
    /// </summary>
    public static LocalizedValidationException SamplingTypeInvalid(string type, string typeFixed)
    {
        return Refusal("SAMPLING_TYPE_INVALID",
            $"Type '{type}' is invalid — allowed: blank (one sample per x pieces) or " +
            $"'{typeFixed}' (fixed sample count).",
            new Dictionary<string, object?> { ["type"] = type, ["fixed"] = typeFixed });
    }

    public static LocalizedValidationException SampleSizeNegative()
    {
        return Refusal("SAMPLE_SIZE_NEGATIVE", "The sample size must be 0 or greater.");
    }

    /// <summary>
    /// The sample and QC-order variants of these release refusals differ only in their key and in
    /// the leading label of the text.
    /// </summary>
    public static LocalizedValidationException SampleMandatoryValuationAutomatic()
    {
        return Refusal("SAMPLE_MANDATORY_VALUATION_AUTOMATIC",
            "Sample release: a mandatory valuation cannot be combined with an automatic release — use " +
            "'Manually Only If OK'.");
    }

    public static LocalizedValidationException OrderMandatoryValuationAutomatic()
    {
        return Refusal("ORDER_MANDATORY_VALUATION_AUTOMATIC",
            "QC-order release: a mandatory valuation cannot be combined with an automatic release — use " +
            "'Manually Only If OK'.");
    }

    public static LocalizedValidationException SampleSignatureNeedsManualRelease()
    {
        return Refusal("SAMPLE_SIGNATURE_NEEDS_MANUAL_RELEASE",
            "Sample release: the electronic signature requires the release mode 'Manually Only If OK'.");
    }

    public static LocalizedValidationException OrderSignatureNeedsManualRelease()
    {
        return Refusal("ORDER_SIGNATURE_NEEDS_MANUAL_RELEASE",
            "QC-order release: the electronic signature requires the release mode 'Manually Only If OK'.");
    }

    /// <summary>
    /// The field name is put at the front of the text and also passed under "field".
    /// </summary>
    public static LocalizedValidationException PictureIsAPath(string field)
    {
        return Refusal("PICTURE_IS_A_PATH",
            $"{field}: enter the picture's file name; it is read from the pictures folder, so a path is not allowed.",
            new Dictionary<string, object?> { ["field"] = field });
    }

    /// <summary>
    /// Parameters default to null, so refusals without values pass no dictionary at all.
    /// </summary>
    private static LocalizedValidationException Refusal(string key, string english,
        Dictionary<string, object?>? parameters = null)
    {
        return new LocalizedValidationException(Prefix + key, english, parameters);
    }
}
