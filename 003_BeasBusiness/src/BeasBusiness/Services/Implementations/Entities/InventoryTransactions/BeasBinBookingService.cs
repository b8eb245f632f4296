/*
 * Books a transaction line's batch into a bin by running the beas_binbooking database procedure on
 * the context's own connection, then turns its one-row answer into a result of code and message.
 * Whether the tenant's provider is HANA decides the command text and the parameter names: CALL
 * with colon placeholders, or EXECUTE with @ names. String inputs are cut to their column widths
 * before they are sent. A database error is logged and reported as code 0 instead of being thrown.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.InventoryTransaction;
using BeasBusiness.Others.Shared;
using BeasBusiness.Others.Shared.Hana;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Sap.Data.Hana;
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Implementations.Entities.InventoryTransactions;

public class BeasBinBookingService : IBeasBinBookingRepository
{
    /// <summary>Transaction batch number column width.</summary>
    private const int BatchNumMaxLength = 36;

    /// <summary>BIN_CODE column width, EXPDB.EXPRESS_BIN_DETAIL.BIN_CODE.</summary>
    private const int BinCodeMaxLength = 20;

    /// <summary>RF_ID column width, EXPDB.EXPRESS_BIN_DETAIL.RF_ID.</summary>
    private const int RfidMaxLength = 72;

    /// <summary>BIN_RESPECTIVE_PERSONNEL_ID column width, EXPDB.EXPRESS_BIN_DETAIL.</summary>
    private const int PersonnelIdMaxLength = 20;

    /// <summary>STATION_ID column width, EXPDB.EXPRESS_BIN_DETAIL.STATION_ID.</summary>
    private const int StationIdMaxLength = 40;

    /// <summary>VERSION column width, EXPDB.EXPRESS_BIN_DETAIL.VERSION.</summary>
    private const int VersionMaxLength = 40;

    /// <summary>The only answer that means the bin was booked.</summary>
    private const int BookedCode = 1;

    private readonly BeasDbContext beasContext;
    private readonly TenantProvider tenantProvider;
    private readonly ILogger<BeasBinBookingService> logger;

    public BeasBinBookingService(BeasDbContext beasContext, TenantProvider tenantProvider, ILogger<BeasBinBookingService> logger)
    {
        this.beasContext = beasContext;
        this.tenantProvider = tenantProvider;
        this.logger = logger;
    }

    public async Task<BeasBinBookingResult> BookAsync(BeasBinBookingRequest request)
    {
        // A null request throws here, before any connection is touched, and is not caught by the
        // DbException handler below.
        ArgumentNullException.ThrowIfNull(request);

        var hana = HanaCancellation.IsHana(tenantProvider.GetProvider());
        var connection = beasContext.Database.GetDbConnection();
        // The connection belongs to the DbContext, so remembering whether it was already open lets
        // finally close it only when this method opened it, and leaves a caller's open connection
        // as it was.
        var openedHere = connection.State != ConnectionState.Open;

        try
        {
            if (openedHere) await connection.OpenAsync();

            await using var command = connection.CreateCommand();
            // Both texts pass the same nine values in the same order; HANA binds them by :name and
            // SQL Server by @name, which matches the prefix rule in AddParameter.
            command.CommandText = hana
                ? "CALL beas_binbooking (:transnum, :instance, :batchnum, :bincode, :rfid, :quantity, :persid, :stationid, :version)"
                : "EXECUTE dbo.beas_binbooking @transnum, @instance, @batchnum, @bincode, @rfid, @quantity, @persid, @stationid, @version";

            AddParameter(command, hana, "transnum", DbType.Int32, request.TransNum);
            AddParameter(command, hana, "instance", DbType.Int32, request.Instance);
            AddParameter(command, hana, "batchnum", DbType.String, Cut(request.BatchNum, BatchNumMaxLength));
            // Cut keeps only the leading characters up to the column width, so a 25-character bin
            // code goes through as its first 20; a null becomes an empty string.
            AddParameter(command, hana, "bincode", DbType.String, Cut(request.BinCode, BinCodeMaxLength));
            AddParameter(command, hana, "rfid", DbType.String, Cut(request.Rfid, RfidMaxLength));
            AddParameter(command, hana, "quantity", DbType.Decimal, request.Quantity);
            AddParameter(command, hana, "persid", DbType.String, Cut(request.PersonnelId, PersonnelIdMaxLength));
            AddParameter(command, hana, "stationid", DbType.String, Cut(request.StationId, StationIdMaxLength));
            AddParameter(command, hana, "version", DbType.String, Cut(request.Version, VersionMaxLength));

            await using var reader = await command.ExecuteReaderAsync();

            // Only the first row is read; no row at all, or a row with fewer than two columns, is
            // reported as not booked with code 0.
            if (!await reader.ReadAsync() || reader.FieldCount < 2)
                return Failed(request, "beas_binbooking returned no answer.");

            var message = reader.IsDBNull(0)
                ? ""
                : (Convert.ToString(reader.GetValue(0), CultureInfo.InvariantCulture) ?? "").Trim();
            // A null code reads as 0, which is never BookedCode, so it is logged below as a
            // refusal.
            var code = reader.IsDBNull(1) ? 0 : Convert.ToInt32(reader.GetValue(1), CultureInfo.InvariantCulture);

            // A code other than 1 is only logged here; the caller still gets the code and message
            // and must decide what a refusal means.
            if (code != BookedCode)
                logger.LogWarning(
                    "beas_binbooking refused transaction {TransNum}/{Instance}, bin {BinCode}: {Code} {Message}",
                    request.TransNum, request.Instance, request.BinCode, code, message);

            return new BeasBinBookingResult(code, message);
        }
        catch (DbException ex)
        {
            logger.LogError(ex, "beas_binbooking failed for transaction {TransNum}/{Instance}, bin {BinCode}",
                request.TransNum, request.Instance, request.BinCode);

            // The result carries code 0 and the provider's own message; exceptions other than
            // DbException are not caught and propagate.
            return new BeasBinBookingResult(0, ex.Message);
        }
        finally
        {
            // This runs on every path, including the early Failed return and the catch, so a
            // connection opened here is not left open.
            if (openedHere) await connection.CloseAsync();
        }
    }

    /// <summary>Logs the failure and reports the bin back as not booked.</summary>
    private BeasBinBookingResult Failed(BeasBinBookingRequest request, string message)
    {
        logger.LogWarning("beas_binbooking: {Message} Transaction {TransNum}/{Instance}, bin {BinCode}",
            message, request.TransNum, request.Instance, request.BinCode);

        return new BeasBinBookingResult(0, message);
    }

    /// <summary>Parameter names carry the @ prefix on SQL Server only.</summary>
    private static void AddParameter(DbCommand command, bool hana, string name, DbType type, object value)
    {
        var parameter = command.CreateParameter();
        // A name such as "bincode" becomes ":bincode" in the HANA text but is registered as
        // "@bincode" for SQL Server.
        parameter.ParameterName = hana ? name : "@" + name;
        parameter.DbType = type;
        // The quantity is the only decimal parameter, and its precision is fixed at 19 digits with
        // 6 after the point.
        if (type == DbType.Decimal)
        {
            parameter.Precision = 19;
            parameter.Scale = 6;
        }
        parameter.Value = value;

        command.Parameters.Add(parameter);
    }

    private static string Cut(string value, int maxLength)
    {
        // Null counts as empty, so every string parameter is sent as text and never as DBNull.
        var text = value ?? "";

        return text.Length <= maxLength ? text : text[..maxLength];
    }
}
