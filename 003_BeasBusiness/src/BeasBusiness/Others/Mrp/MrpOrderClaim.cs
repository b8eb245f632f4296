using BeasBusiness.Data;
using BeasBusiness.Models.MrpOrder;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Others.Mrp;

/// <summary>
/// Reserves a batch of MRP order requests for one run by flipping <c>Status</c> to the
/// claimed state. Runs may be concurrent, so reservation is an atomic conditional update
/// rather than a read followed by a write.
/// </summary>
/// <remarks>
/// The requests' original statuses are kept per id, so <see cref="ReleaseAsync"/> can hand
/// them back.
/// </remarks>
internal sealed class MrpOrderClaim
{
	/// <summary>The value that marks a request as picked up by a run in progress.</summary>
	internal const int ClaimedStatus = 1;

	private readonly BeasDbContext beasContext;
	/// <summary>
	/// Requests still held by this claim; Settle removes ids, and ReleaseAsync restores only what
	/// is left.
	/// </summary>
	private readonly Dictionary<int, MrpOrderDB> pending;
	/// <summary>
	/// Status as loaded, kept for every request, even settled ones, so the restore value is known
	/// per id.
	/// </summary>
	private readonly Dictionary<int, int?> openStatus;

	private MrpOrderClaim(BeasDbContext beasContext, IReadOnlyCollection<MrpOrderDB> requests)
	{
		this.beasContext = beasContext;
		// Duplicate ids in requests make ToDictionary throw before anything is claimed.
		pending = requests.ToDictionary(r => r.Id);
		openStatus = requests.ToDictionary(r => r.Id, r => r.Status);
	}

	/// <summary>
	/// Claims every request, provided all of them are still open — no status or status 0 —
	/// or fails with <paramref name="refusal"/> without claiming anything.
	/// </summary>
	/// <remarks>
	/// One statement flips the whole batch, restricted to the open ones among the
	/// requests that were loaded; a never-used row has no status at all, so the open
	/// condition has to allow it.
	/// </remarks>
	/// <param name="beasContext">The open database context.</param>
	/// <param name="requests">The loaded, still unclaimed requests.</param>
	/// <param name="refusal">The message for a batch that lost a race to another run.</param>
	/// <param name="ct">Cancels the statement.</param>
	public static async Task<MrpOrderClaim> TakeAsync(
		BeasDbContext beasContext, IReadOnlyCollection<MrpOrderDB> requests, string refusal, CancellationToken ct)
	{
		MrpOrderClaim claim = new(beasContext, requests);

		// Providers without relational support cannot run ExecuteUpdate, so claiming falls back to
		// tracked entities.
		if (!beasContext.Database.IsRelational())
		{
			await claim.TakeTrackedAsync(refusal, ct);
			return claim;
		}

		List<int> ids = [.. claim.pending.Keys];
		await using Microsoft.EntityFrameworkCore.Storage.IDbContextTransaction transaction =
			await beasContext.Database.BeginTransactionAsync(ct);

		// The update counts only rows still open; fewer than the batch size means another run took
		// some.
		if (await beasContext.MrpOrders
			.Where(o => ids.Contains(o.Id) && (o.Status == null || o.Status == 0))
			.ExecuteUpdateAsync(s => s.SetProperty(o => o.Status, ClaimedStatus), ct) != ids.Count)
		{
			// Throwing before commit lets the transaction dispose and roll back, so no row of the
			// batch stays claimed.
			throw new InvalidOperationException(refusal);
		}

		await transaction.CommitAsync(ct);
		return claim;
	}

	/// <summary>
	/// Stops tracking the given requests, so <see cref="ReleaseAsync"/> leaves them claimed.
	/// </summary>
	/// <param name="requests">The requests to leave claimed.</param>
	public void Settle(IEnumerable<MrpOrderDB> requests)
	{
		foreach (MrpOrderDB request in requests)
		{
			pending.Remove(request.Id);
		}
	}

	/// <summary>
	/// Restores the requests this claim still holds to their original status, in one
	/// statement per distinct status. A request that is no longer claimed is left alone.
	/// </summary>
	public async Task ReleaseAsync()
	{
		if (pending.Count == 0)
		{
			return;
		}

		if (!beasContext.Database.IsRelational())
		{
			await ReleaseTrackedAsync();
			return;
		}

		// One statement per original status, since ExecuteUpdate sets a single value for all
		// matched rows.
		foreach (var group in pending.Keys.GroupBy(id => openStatus[id]))
		{
			int? status = group.Key;
			List<int> ids = [.. group];

			// Only rows that are still claimed are restored.
			await beasContext.MrpOrders
				.Where(o => ids.Contains(o.Id) && o.Status == ClaimedStatus)
				.ExecuteUpdateAsync(s => s.SetProperty(o => o.Status, status));
		}

		// Cleared so a second ReleaseAsync does nothing.
		pending.Clear();
	}

	/// <summary>Claims on a store that cannot run the relational statement, relying on change tracking.</summary>
	private async Task TakeTrackedAsync(string refusal, CancellationToken ct)
	{
		// Checked on loaded values only, so this path cannot see changes made by another context.
		if (pending.Values.Any(r => r.Status is not (null or 0)))
		{
			throw new InvalidOperationException(refusal);
		}

		foreach (MrpOrderDB request in pending.Values)
		{
			request.Status = ClaimedStatus;
		}

		await beasContext.SaveChangesAsync(ct);
	}

	/// <summary>Releases on a store that cannot run the relational statement, relying on change tracking.</summary>
	private async Task ReleaseTrackedAsync()
	{
		foreach (MrpOrderDB request in pending.Values)
		{
			request.Status = openStatus[request.Id];
		}

		// Cleared before saving, so a failed save is not retried by calling ReleaseAsync again.
		pending.Clear();
		await beasContext.SaveChangesAsync(CancellationToken.None);
	}
}
