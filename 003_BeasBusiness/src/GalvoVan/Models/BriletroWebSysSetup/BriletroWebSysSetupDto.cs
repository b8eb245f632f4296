namespace GalvoVan.Models.BriletroWebSysSetup;

public class BriletroWebSysSetupDto
{
	/// <summary>
	/// Non-nullable, so it reads 0 when never assigned.
	/// </summary>
	public int TablePageSize { get; set; }
}
