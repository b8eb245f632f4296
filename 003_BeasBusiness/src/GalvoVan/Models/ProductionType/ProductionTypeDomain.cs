using BeasBusiness.Others.Exceptions;

namespace BeasBusiness.Models.ProductionType;

/// <summary>
/// Editable fields of a production type without the key or record metadata; ClearHiddenFields
/// should run before Validate so cleared fields are not checked.
/// </summary>
internal class ProductionTypeDomain
{
	/// <summary>
	/// Allowed first valuation codes; anything else is rejected unless it equals the stored value.
	/// </summary>
	private static readonly string[] Valuations = ["S", "N", "T", "V", "P", "Z", "L"];
	private static readonly string[] SecondValuations = ["MG", "MV", "HG", "HV", "SG", "SV"];
	private static readonly string[] PostingTypes = ["M", "L", "F"];
	private static readonly string[] PostingPriceMethods = ["K", "E", "P", "D"];
	/// <summary>
	/// Only these valuations keep a second valuation; "S" and "Z" always lose it.
	/// </summary>
	private static readonly string[] ValuationsWithSecondValuation = ["N", "P", "V", "T", "L"];
	private const string ValuationAsManualPosting = "S";

	public required string Description { get; set; }
	public int? TimeCalculate { get; set; }
	public int? Locked { get; set; }
	public int? OverheadCosts { get; set; }
	public int? WipDiff { get; set; }
	public int? PlanningOrder { get; set; }
	public string? BitmapClose { get; set; }
	public string? BitmapLock { get; set; }
	public int? ColorNumber { get; set; }
	public int? Invisible { get; set; }
	public int? EditInWorkOrder { get; set; }
	public int? ProjectOrder { get; set; }
	public string? ProductionValuation { get; set; }
	public string? ProductionValuation2 { get; set; }
	public string? PostingPriceMethod { get; set; }
	public int? ExpandAll { get; set; }
	public int? PostInPrice { get; set; }
	public int? PostInBatchManually { get; set; }
	public string? ProductionPostingType { get; set; }
	public string? UDF1 { get; set; }
	public string? UDF2 { get; set; }
	public string? UDF3 { get; set; }
	public string? UDF4 { get; set; }
	public int? CanCreateForLockedVersion { get; set; }

	/// <summary>
	/// The flag comes from company settings; clearing is unconditional, so a value sent for a
	/// hidden field is lost without an error.
	/// </summary>
	public void ClearHiddenFields(bool companyPostsByBackflush)
	{
		// A second valuation is only kept for valuations that use one
		if (!ValuationsWithSecondValuation.Contains(ProductionValuation))
		{
			// A null valuation is not in the list either, so a missing valuation also clears the
			// second one.
			ProductionValuation2 = null;
		}

		// Posting price method is only kept for the "S" valuation — clear for every other one
		if (ProductionValuation != ValuationAsManualPosting)
		{
			PostingPriceMethod = null;
		}

		// Postings made by backflush carry no posting type selection
		if (companyPostsByBackflush)
		{
			ProductionPostingType = null;
		}
	}

	/// <summary>
	/// Collects every failing field before throwing, so a caller gets all range errors at once;
	/// stored is null on create, so then only listed codes or null pass.
	/// </summary>
	public void Validate(bool postingPriceMethodIsPriceList, ProductionTypeDB? stored = null)
	{
		var errors = new List<FieldError>();

		// Value must be listed in constants (null is always valid); on update a value equal to the stored one
		// is accepted even when it is not in the list, while a changed value not in the list is rejected
		AddIfNotListed(errors, nameof(ProductionTypeDomain.ProductionValuation), ProductionValuation, stored?.ProductionValuation, Valuations);
		AddIfNotListed(errors, nameof(ProductionTypeDomain.ProductionValuation2), ProductionValuation2, stored?.ProductionValuation2, SecondValuations);
		AddIfNotListed(errors, nameof(ProductionTypeDomain.ProductionPostingType), ProductionPostingType, stored?.ProductionPostingType, PostingTypes);

		// A company posting by price list does not validate the posting price method
		if (!postingPriceMethodIsPriceList)
		{
			// With price-list posting, any price method text passes, even one outside the list.
			AddIfNotListed(errors, nameof(ProductionTypeDomain.PostingPriceMethod), PostingPriceMethod, stored?.PostingPriceMethod, PostingPriceMethods);
		}

		if (errors.Count > 0)
		{
			throw new FieldValidationException(errors);
		}
	}

	private static void AddIfNotListed(List<FieldError> errors, string field, string? value, string? storedValue, string[] allowed)
	{
		// Listed codes match exactly and case-sensitively, so "s" is rejected unless it was
		// already stored.
		if (value == null || allowed.Contains(value))
		{
			return;
		}

		// Differs only by surrounding blanks (CHAR padding) → identical
		if (value != storedValue?.Trim())
		{
			errors.Add(new(field, FieldRule.Range));
		}
	}
}
