namespace BeasBusiness.Services.Implementations.Entities.QcOrders;

/// <summary>
/// Constant document values written onto new QC order rows.
/// </summary>
internal static class QcDocumentValues
{
  /// <summary>
  /// Copy-file flag set for every new order.
  /// </summary>
  internal const int CopyFileOn = 1;

  /// <summary>
  /// Bitmap path for image documents.
  /// </summary>
  internal const string ImageBitmap = @"bmp\document-image.png";

  /// <summary>
  /// Bitmap path for text documents.
  /// </summary>
  internal const string TextBitmap = @"bmp\document-text.png";
}
