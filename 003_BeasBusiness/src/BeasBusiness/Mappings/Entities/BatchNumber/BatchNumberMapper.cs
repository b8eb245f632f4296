using BeasBusiness.Models.BatchNumber;
using BeasBusiness.Models.BinLocation;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Manufacturer;
using BeasBusiness.Models.QcValuation;
using System.Linq.Expressions;
using static BeasBusiness.Mappings.Entities.BinLocation.BinLocationMapper;
using static BeasBusiness.Mappings.Entities.Item.ItemMapper;
using static BeasBusiness.Mappings.Entities.Manufacturer.ManufacturerMapper;
using static BeasBusiness.Mappings.Entities.QcValuation.QcValuationMapper;

namespace BeasBusiness.Mappings.Entities.BatchNumber
{
    /// <summary>
    /// Maps a batch row to its DTO; the item comes in as a separate argument, not as a navigation.
    /// </summary>
    internal static class BatchNumberMapper
    {
        /// <summary>
        /// Every navigation is checked for null before its mapper is invoked, so rows loaded
        /// without an expand map to null instead of throwing.
        /// </summary>
        public static readonly Expression<Func<BatchNumberDB, ItemDB, BatchNumberDto>> FromDbToDto =
            (db, item) => new BatchNumberDto
            {
                // Composite PK
                ItemCode = db.ItemCode,
                BatchNumber = db.BatchNumber,

                // Demand date
                DemandDate = db.DemandDate,

                // Expiry date
                ExpiryDate = db.ExpiryDate,

                // Manufacture date
                ManufactureDate = db.ManufactureDate,

                // Admission date
                AdmissionDate = db.AdmissionDate,

                // Status and QC valuation
                Active = db.Active,
                ValuationID = db.ValuationID,
                ValuationStatus = db.ValuationStatus,
                Valuation = db.Valuation != null ? QcValuationMapper.Compile().Invoke(db.Valuation) : null,

                // BP catalog number
                BPCatalogNumber = db.BPCatalogNumber,

                // Shelf life date
                ShelfLifeDate = db.ShelfLifeDate,

                // Manufacturer FK
                ManufacturerID = db.ManufacturerID,

                // Manufacturer -- read-only expand navigation property
                Manufacturer = db.Manufacturer != null ? ManufacturerMapper.Compile().Invoke(db.Manufacturer) : null,

                // Item version FK
                ItemVersionID = db.ItemVersionID,

                // Item version -- read-only expand navigation property
                ItemVersion = db.ItemVersion != null ? ItemVersionMapper.Compile().Invoke(db.ItemVersion) : null,

                // Item -- read-only expand navigation property
                Item = item != null ? BatchItemMapper.Compile().Invoke(item, null) : null,

                // Bin location FK
                BinLocationID = db.BinLocationID,

                // Bin location -- read-only expand navigation property
                BinLocation = db.BinLocation != null ? BinLocationMapper.Compile().Invoke(db.BinLocation) : null
            };
    }
}
