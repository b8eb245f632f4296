using BeasBusiness.Models.System.SapImages;

namespace BeasBusiness.Services.Repositories.System;

/// <summary>
/// File-system access to SAP item and business-partner images.
/// </summary>
public interface ISapImagesRepository
{
	/// <summary>
	/// Resolves an OITM.PicturName value to its absolute file-system path. The caller
	/// may supply either just a basename (<c>abc.jpg</c>) or a relative path that
	/// includes the configured prefix (<c>\Item_Pictures\abc.jpg</c>) — both forms are
	/// stripped down and re-rooted at the configured directory. Subdirectory paths and
	/// traversal sequences (..) are rejected. Returns null when the file doesn't exist.
	/// </summary>
	Task<string?> GetFilePathAsync(string fileName);

	/// <summary>
	/// Saves an uploaded file under the SAP image directory. The caller chooses the
	/// final filename (item code, card code, etc.) — the same name SAP stores in
	/// OITM.PicturName. When <paramref name="overwrite"/> is false, the call fails
	/// if a file with that name already exists.
	/// </summary>
	Task<SapImageUploadResult> UploadAsync(string originalFileName, Stream stream, bool overwrite);
}
