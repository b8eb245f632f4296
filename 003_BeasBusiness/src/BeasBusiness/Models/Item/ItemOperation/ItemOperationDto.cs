/*
 * Public transfer shape of an item operation, the only one of the three operation classes visible
 * outside the assembly. It repeats most ItemOperationDB fields, including images and audit data,
 * and requires ItemCode and PositionId. It adds members with no stored column: six bools after
 * SlaveOpBelongsToMaster, ClockMandatory, two ActiveFormula values and two strings with defaults.
 * BdeFlag from the entity has no property here.
 */
namespace BeasBusiness.Models.Item.ItemOperation

{
    public class ItemOperationDto
    {
        public required string ItemCode { get; set; }

        public required int PositionId { get; set; }

        public string? PositionText { get; set; }

        public string? OperationCode { get; set; }

        public string? OperationDescription { get; set; }

        public string? OperationType { get; set; }

        /// <summary>
        /// No ? and no default, so ResourceCode is null after construction until something sets it,
        /// even though the type says string.
        /// </summary>
        public string ResourceCode { get; set; }

        /// <summary>
        /// Non-nullable like in ItemOperationDomain, so an unset time shows up as 0 here rather
        /// than null.
        /// </summary>
        public decimal SetupTime { get; set; }

        public decimal ProcessTime { get; set; }  

        public DateTime? DateFrom { get; set; }

        public DateTime? DateTo { get; set; }

        public string? IVersionFrom { get; set; }

        public string? IVersionTo { get; set; }

        public string? IVersionRange { get; set; }
 
        public decimal? ScrapPercent { get; set; }

        public decimal? ScrapFixedQty { get; set; }

        /// <summary>
        /// int? here, matching ItemOperationDB, while ItemOperationDomain uses decimal?.
        /// </summary>
        public int? FactorPerProductionUoM { get; set; }

        public string? ConfirmInUnits { get; set; }

        public int? SlaveOpBelongsToMaster { get; set; } 

        /// <summary>
        /// These six bools have no column in ItemOperationDB and are false on a new instance until
        /// set.
        /// </summary>
        public bool InvisibleInPrecalculation { get; set; }

        public bool ValueOnlyInPrecalculation { get; set; }

        public bool LoginBlock { get; set; }

        public bool BlockClosingWithLessQty { get; set; }

        public bool InvisibleInPostCalculation { get; set; }
        public bool ResourceOptimization { get; set; }
 

        public string? ShortVariantDef { get; set; }
        public string? Image1 { get; set; }
  
        public string? Image2 { get; set; } 

        public string? Image3 { get; set; } 

        public string? BitmapName { get; set; }

        public int? ColorId { get; set; }

        public int? NonSynchronized { get; set; } 
 
        public string? CostCenterId { get; set; }


        public string? TimeRecordingFlag { get; set; }

       
        public DateTime? TimeRecordingDate { get; set; }

        public decimal? SetupTime2 { get; set; }

        public decimal? AuxiliaryTime { get; set; }

        public decimal? PostProcessTime { get; set; }

        public decimal? Yield { get; set; }

        public decimal? Quantity { get; set; }

        public decimal? OverlapLimit { get; set; }

        public decimal? LotSize { get; set; }

        public decimal? PartialLotSize { get; set; }


        public string? WageGroup { get; set; }

        public string? ProcessingType { get; set; }

        public string? ProcessingTypeId { get; set; }

        public int? MultiMachineOperator { get; set; }

        public string? MultiMachineAllocation { get; set; }

        public decimal? MultiMachineAllocationQty { get; set; }

        public string? TimeType { get; set; }

        /// <summary>
        /// decimal? here as in the entity, but int? in the domain class.
        /// </summary>
        public decimal? QuantityPerTime { get; set; }

        /// <summary>
        /// ClockMandatory also has no stored column and defaults to false.
        /// </summary>
        public bool ClockMandatory { get; set; }



        public string? ActiveFormula { get; set; }

        /// <summary>
        /// ActiveFormulaValue1 and ActiveFormulaValue2 have no stored column; they sit beside the
        /// ActiveFormula text, whose column allows 100 characters.
        /// </summary>
        public decimal? ActiveFormulaValue1 { get; set; }

        public decimal? ActiveFormulaValue2 { get; set; }

        public string? Formula { get; set; }

        public string? CaftInfo { get; set; }

        public string? QualityControlId { get; set; }

        public string? VendorCode { get; set; }

        public decimal? ConfirmFactor { get; set; }

        public string? SubcontractItemCode { get; set; }


        public string? SubcontractFlag { get; set; }

        public decimal? SubcontractPrice { get; set; }

        public decimal? SubcontractPricePer { get; set; }

        public decimal? SubcontractMinPrice { get; set; }

        public decimal? SubcontractTransportPrice { get; set; }

        public int? SubcontractTransportPriceType { get; set; }

        public string? SubcontractCurrency { get; set; }

        public string? TimeTypeId { get; set; }

        public string? Milestone { get; set; }

        public string? SetupTimeTypeId { get; set; }

        public string? AuxiliaryTimeTypeId { get; set; }

        public string? PostProcessTimeTypeId { get; set; }

        public string? PersonnelTimeTypeId { get; set; }

        public string? Scripts { get; set; }

        public string? BeasVersion { get; set; }
        public int? SortId { get; set; }

        public string? Instructions { get; set; }

        public string? PurchaseOrderWarehouse { get; set; }

        public string? UDF1 { get; set; }
        public string? UDF2 { get; set; }
        public string? UDF3 { get; set; }
        public string? UDF4 { get; set; }
        public string? UDF5 { get; set; }
        public string? UDF6 { get; set; }
        public string? UDF7 { get; set; }
        public string? UDF8 { get; set; }
        public string? UDF9 { get; set; }
        public string? UDF10 { get; set; }
        public string? UDF11 { get; set; }
        public string? UDF12 { get; set; }
        public string? UDF13 { get; set; }
        public string? UDF14 { get; set; }
        public string? UDF15 { get; set; }
        /// <summary>
        /// Audit fields come from the entity; ItemOperationDomain has none, so a path through the
        /// domain class would not carry them.
        /// </summary>
        public DateTime? CreatedTimestamp { get; set; }
        public string? CreatedUser { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
        public string? ModifiedUser { get; set; }



        /// <summary>
        /// Set by the property initializer at construction, so it reads "min" unless a caller or
        /// deserializer assigns another value; no stored column backs it.
        /// </summary>
        public string TimeUnitSuffix { get; set; } = "min";

        /// <summary>
        /// Defaults to "J" in the same way; this class does not interpret the value.
        /// </summary>
        public string ActiveFormulaType { get; set; } = "J";
    }
}
