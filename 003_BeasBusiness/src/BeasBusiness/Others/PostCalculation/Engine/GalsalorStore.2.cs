using System.Data;
using Microsoft.Data.SqlClient;

namespace BeasBusiness.Others.PostCalculation.Engine;

internal sealed partial class GalsalorStore
{
    // ══════════════════════════════════════════════════════════════════════
    // MAESTROS
    // ══════════════════════════════════════════════════════════════════════

    public async Task<List<GalsalorBomLine>> LoadBomAsync(int tableBaseId, CancellationToken ct)
    {
        // Loads the bill of materials for one production order, keyed by tableBaseId; the query
        // text is kept in GalsalorQueries so this method only binds parameters and maps rows.
        string sql = GalsalorQueries.LoadBom;
        var p = new { tableBaseId };
        // Runs on the store's shared connection and transaction, so the read sees uncommitted
        // changes made earlier in the same costing run.
        var rows = await conn.QueryAsync<er<int, int, int, decimal?, decimal?>>(new CommandDefinition(sql, p, transaction: tx, cancellationToken: ct));

        // The order of Column1..Column5 must match the SELECT order in LoadBom, because the
        // mapping is positional.
        return rows.Select(r => new GalsalorBomLine(r.Column1, r.Column2, r.Column3, r.Column4, r.Column5)).ToList();
    }

    // ══════════════════════════════════════════════════════════════════════
    // SALIDAS
    // ══════════════════════════════════════════════════════════════════════

    public async Task<List<GalsalorMovement>> GetOutputRowsAsync(int docEntry, DateTime periodStart, DateTime periodEnd, bool continuous, bool directRate, CancellationToken ct)
    {
        var sql = GalsalorQueries.GetOutput;
        var p = new
        {
            DocEntry = docEntry,
            Start = periodStart,
            End = periodEnd,
            continuous,
            useDirectRate = directRate,
            IdQualityDefault = this.IdQualityDefault,
            InputValidInvoice = ResolveValidInvoiceYn(Direction.Entry, this),
            OutputValidInvoice = ResolveValidInvoiceYn(Direction.Exit, this)
        };

        var rows = await conn.QueryAsync<er<int?, int?, int, string, int, decimal?, decimal?, decimal?, decimal?, decimal?, string, string, string, string>>(new CommandDefinition(sql, p, transaction: tx, cancellationToken: ct));
        // The fourteen columns map to GalsalorMovement by position; reordering the query's SELECT list
        // silently swaps values.
        return [.. rows.Select(r => new GalsalorMovement(r.Column1, r.Column2, r.Column3, r.Column4, r.Column5, r.Column6, r.Column7, r.Column8, r.Column9, r.Column10, r.Column11, r.Column12, r.Column13, r.Column14))];
    }
}
