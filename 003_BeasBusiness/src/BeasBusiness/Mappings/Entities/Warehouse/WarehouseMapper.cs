using System;
using System.Linq.Expressions;

using BeasBusiness.Models.Warehouse;

namespace BeasBusiness.Mappings.Entities.Warehouse;

// ─────────────────────────────────────────────────────────────
// WarehouseMapper.cs
// Entity  : Warehouse
// ─────────────────────────────────────────────────────────────
internal static class WarehouseMapper
{
    /// <summary>
    /// Projection Expression per EF Core.
    /// </summary>
    public static readonly Expression<Func<WarehouseDB, WarehouseDto>> FromDbToDto =
        db => new WarehouseDto
        {
            // ── Identificazione ────────────────────────────────
            WhsCode = db.WhsCode,
            WhsName = db.WhsName,
            InternalKey = db.InternalKey,
            GroupCode = db.GroupCode,

            // ── Flags ──────────────────────────────────────────
            Locked = db.Locked,
            Inactive = db.Inactive,
            DataSource = db.DataSource,
            DropShip = db.DropShip,
            Nettable = db.Nettable,
            Excisable = db.Excisable,
            External = db.External,

            // ── Location e configurazioni ──────────────────────
            Location = db.Location,
            BPLid = db.BPLid,
            OwnerCode = db.OwnerCode,

            // ── Indirizzo — stringhe ────────────────────────────
            Street = db.Street,
            StreetNo = db.StreetNo,
            Block = db.Block,
            Building = db.Building,
            ZipCode = db.ZipCode,
            City = db.City,
            County = db.County,
            Country = db.Country,
            State = db.State,
            AddressType = db.AddressType,
            ShipToAddress = db.ShipToAddress,
            Address2 = db.Address2,
            Address3 = db.Address3,

            // ── Fiscali e localizzazione ───────────────────────
            FederalTaxId = db.FederalTaxId,
            GlobalLocationNumber = db.GlobalLocationNumber,
            TaxOffice = db.TaxOffice,
            LegalText = db.LegalText,
            VatGroup = db.VatGroup,
            UseTax = db.UseTax,

            // ── Bin Location config ────────────────────────────
            BinActivated = db.BinActivated,
            BinSeparator = db.BinSeparator,
            DefaultBinAbsEntry = db.DefaultBinAbsEntry,
            DefaultBinEnforced = db.DefaultBinEnforced,
            AutoIssueMethod = db.AutoIssueMethod,
            ManageSerialAndBatch = db.ManageSerialAndBatch,

            // ── Receive config ─────────────────────────────────
            ReceiveItemsBy = db.ReceiveItemsBy,
            ReceiveBinEnabled = db.ReceiveBinEnabled,
            ReceiveEmptyBin = db.ReceiveEmptyBin,
            ReceiveMaxQuantity = db.ReceiveMaxQuantity,
            AutoReceiveMethod = db.AutoReceiveMethod,
            ReceiveMaxWeight = db.ReceiveMaxWeight,
            ReceiveUpTo = db.ReceiveUpTo,

            // ── Conti Contabili ────────────────────────────────
            BalanceInventoryAccount = db.BalanceInventoryAccount,
            SalesCostAccount = db.SalesCostAccount,
            TransferAccount = db.TransferAccount,
            RevenuesAccount = db.RevenuesAccount,
            VarianceAccount = db.VarianceAccount,
            DecreaseAccount = db.DecreaseAccount,
            IncreaseAccount = db.IncreaseAccount,
            ReturnAccount = db.ReturnAccount,
            ExpensesAccount = db.ExpensesAccount,
            EURevenueAccount = db.EURevenueAccount,
            EUExpenseAccount = db.EUExpenseAccount,
            ForeignRevenueAccount = db.ForeignRevenueAccount,
            ForeignExpenseAccount = db.ForeignExpenseAccount,
            ExemptIncomeAccount = db.ExemptIncomeAccount,
            PriceDifferenceAccount = db.PriceDifferenceAccount,
            ExchangeRateAccount = db.ExchangeRateAccount,
            BalanceAccount = db.BalanceAccount,
            PurchaseAccount = db.PurchaseAccount,
            PurchaseReturnAccount = db.PurchaseReturnAccount,
            PurchaseOffsetAccount = db.PurchaseOffsetAccount,
            ShippedGoodsAccount = db.ShippedGoodsAccount,
            VatRevenueAccount = db.VatRevenueAccount,
            DecreaseGLAccount = db.DecreaseGLAccount,
            IncreaseGLAccount = db.IncreaseGLAccount,
            StockRevaluationAccount = db.StockRevaluationAccount,
            StockOffsetAccount = db.StockOffsetAccount,
            WipAccount = db.WipAccount,
            WipVarianceAccount = db.WipVarianceAccount,
            CostRevaluationAccount = db.CostRevaluationAccount,
            CostOffsetAccount = db.CostOffsetAccount,
            ExpenseClearingAccount = db.ExpenseClearingAccount,
            ExpenseOffsetAccount = db.ExpenseOffsetAccount,
            ARCreditMemoAccount = db.ARCreditMemoAccount,
            ARCreditMemoForeignAccount = db.ARCreditMemoForeignAccount,
            ARCreditMemoEUAccount = db.ARCreditMemoEUAccount,
            ARCreditMemoExpenseAccount = db.ARCreditMemoExpenseAccount,
            APCreditMemoAccount = db.APCreditMemoAccount,
            APCreditMemoForeignAccount = db.APCreditMemoForeignAccount,
            APCreditMemoEUAccount = db.APCreditMemoEUAccount,
            RevenueReturnAccount = db.RevenueReturnAccount,
            NegativeStockAccount = db.NegativeStockAccount,
            StockInTransitAccount = db.StockInTransitAccount,
            PurchaseBalanceAccount = db.PurchaseBalanceAccount,
            WhIncomingCenterAccount = db.WhIncomingCenterAccount,
            WhOutgoingCenterAccount = db.WhOutgoingCenterAccount,
            WipOffsetAccount = db.WipOffsetAccount,
            StockOffsetPLAccount = db.StockOffsetPLAccount,
            FreeChargeSalesAccount = db.FreeChargeSalesAccount,
            FreeChargePurchaseAccount = db.FreeChargePurchaseAccount,

            // ── Responsabili e utente ──────────────────────────
            StoreKeeper = db.StoreKeeper,
            Shipper = db.Shipper,
            UserSign = db.UserSign,
            UserSign2 = db.UserSign2,

            // ── System ─────────────────────────────────────────
            ObjectType = db.ObjectType,
            LogInstance = db.LogInstance,
            CreateDate = db.CreateDate,
            UpdateDate = db.UpdateDate,

            // ── BEAS ───────────────────────────────────────────
            BeasLocked = db.BeasLocked,
            BeasCardCode = db.BeasCardCode,
            BeasReservation = db.BeasReservation,
            BeasProduction = db.BeasProduction,
            BeasProductionPriceList = db.BeasProductionPriceList,
            BeasVariant = db.BeasVariant,
            BeasQcWarehouseCode = db.BeasQcWarehouseCode,
            BeasBitmap = db.BeasBitmap,
            BeasColor = db.BeasColor,
            BeasWmsProductionLine = db.BeasWmsProductionLine
        };
}
