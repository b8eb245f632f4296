using System.Threading.Tasks;

using BeasBusiness.Models.StockMovement;

namespace BeasBusiness.Services.Repositories.Views;

// Executes the prepared inventory-movements stored procedure over the latest BEAS backend
// through ISqlJsonService. The SQL assembly/contract parity plane (/Data, SQLQueries) stays
// behind the stored procedure only.
public interface IInventoryMovementsRepository
{
	/// <summary>
	/// Returns movements for the query as a single response DTO.
	/// </summary>
	Task<StockMovementResponseDto> GetMovements(
		StockMovementQueryDto query,
		CancellationToken ct);
}
