/*
 * Expression tree that builds a QC order DTO from a database row plus numbering settings supplied
 * by the caller.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.QcOrder;

namespace BeasBusiness.Mappings.Entities.QcOrder;

internal static class QcOrderMapper
{
  /// <summary>
  /// DocEntry fills AbsEntry and SetsSerialNumber and, padded with leading zeros, Code; INCOMING
  /// orders get ByQuotation, all other types ByOrder.
  /// </summary>
  public static readonly Expression<Func<QcOrderDB, int, int, int, int?, string, string, QcOrderDto>> FromDbToDto = (x, leadingZerosCount, lengthNumbering, minLengthNumbering, startingNumber, prefixSetting, suffixSetting) => new QcOrderDto()
  {
    AbsEntry = x.DocEntry,
    Code = QcOrderMappingHelper.PadWithLeadingZeros(leadingZerosCount, x.DocEntry.ToString()),
    SettingsCode = x.DocNum,
    NumberingDocName = x.DocType.Type == QcOrderType.INCOMING ? Constants.ByQuotation : Constants.ByOrder,
    SetsSerialNumber = x.DocEntry,
    TypeOfDocument = x.DocType.Value,
    NumberingLenght = lengthNumbering,
    StartingNumber = startingNumber,
    ValuePrefixSettings = QcOrderMappingHelper.BuildPrefixDto(x.DocType.Type, x.WarehouseCode, lengthNumbering, minLengthNumbering, prefixSetting, x.ProductionOrder!),
    ValueSufixSettings = suffixSetting
  };
}
