/*
 * Loads one page of open document lines, merging sales order lines and invoice lines into one
 * sorted, paged list with a total count. GetOrders picks the SQL dialect from the tenant's
 * provider string. It builds a UNION ALL query through the matching Build*UnionQuery method, whose
 * two filter builders append optional WHERE fragments, and builds the matching parameter list with
 * BuildAllParameters. The same union text runs twice: once ordered and paged for the rows, and
 * once wrapped in COUNT(*) for the total. Placeholder names written by the filter builders and
 * parameter names created by BuildAllParameters must stay in step, branch by branch and condition
 * by condition.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.SalesOrderToProduction;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Others.Utils;
using BeasBusiness.Services.Repositories.Views;
using BeasBusiness.Services.Implementations.Views.InventoryMovements;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Services.Implementations.Views.SalesOrderToProduction
{
    /// <summary>
    /// Implements the repository interface with raw SQL against the tenant's database and keeps no
    /// state between calls beyond the injected services.
    /// </summary>
    public class SalesOrderToProductionService : ISalesOrderToProductionRepository
    {
        /// <summary>
        /// Supplies the provider string that chooses between the MSSQL query text and the
        /// double-quoted HANA-style text.
        /// </summary>
        private readonly TenantProvider tenantProvider;
        /// <summary>
        /// Its Database facade runs both raw queries in GetOrders.
        /// </summary>
        private readonly BeasDbContext beasContext;
        /// <summary>
        /// Used only to record failures in GetOrders before they are rethrown.
        /// </summary>
        private readonly ILogger<SalesOrderToProductionService> logger;

        /// <summary>
        /// Stores the three dependencies without checking them or querying anything.
        /// </summary>
        public SalesOrderToProductionService(BeasDbContext beasContext, TenantProvider tenantProvider, ILogger<SalesOrderToProductionService> logger)
        {
            this.beasContext = beasContext;
            this.tenantProvider = tenantProvider;
            this.logger = logger;
        }

        /// <summary>
        /// Valid sort columns — whitelist to prevent SQL injection via sortBy parameter.
        /// </summary>
        private static readonly HashSet<string> ValidSortColumns = new(StringComparer.OrdinalIgnoreCase)
        {
            "DocEntry", "LineNum", "DocNum", "CreateDate", "CardCode", "CardName",
            "ItemCode", "Description", "Quantity", "OpenQty", "RemainingQty", "ShipDate",
            "Warehouse", "Source", "OnHand", "OnOrder", "IsCommitted", "UoM",
            "Version", "Project", "Position", "NumAtCard", "OrderOnHand",
            "DrawingNumber", "ItmsGrpCod", "OrderType", "BranchName"
        };

        /// <summary>
        /// Returns one page of rows and the unpaged total for the given filters. A null or empty
        /// itemCodes, a blank cardCode or warehouse, and a null date each drop their filter. skip
        /// and top go straight into the paging clause, so skip=100 and top=50 yield rows 101 to 150
        /// of the sorted result. Any exception, including cancellation through ct, is logged and
        /// rethrown.
        /// </summary>
        public async Task<SalesOrderToProductionResponseDto> GetOrders(
            string[] itemCodes,
            string cardCode,
            string warehouse,
            DateTime? dateFrom,
            DateTime? dateTo,
            int top,
            int skip,
            string sortBy,
            string sortDirection,
            CancellationToken ct)
        {
            // Wraps the whole sequence, so failures in query building, in the page query and in
            // the count query all reach the same log call.
            try
            {
                // Only the exact string "MSSQL" selects bracket quoting, @ placeholders and
                // OFFSET/FETCH. Every other value takes the double-quoted, colon-placeholder,
                // LIMIT/OFFSET path.
                string dbProvider = tenantProvider.GetProvider();

                // Validate and build safe ORDER BY clause from whitelisted columns only
                if (!ValidSortColumns.Contains(sortBy))
                {
                    // An unknown or misspelled column falls back to ShipDate instead of failing.
                    // ObjType, WarehouseName, VRI and ShortVariant are selected but not
                    // whitelisted, so sorting by them also lands here.
                    sortBy = "ShipDate";
                }

                // Only "asc" in any casing gives ascending order. Null, empty or any other text,
                // such as "ascending", gives DESC.
                string direction = sortDirection?.Equals("asc", StringComparison.OrdinalIgnoreCase) == true
                    ? "ASC"
                    : "DESC";

                // The name is quoted in the dialect's identifier style and refers to the union's
                // output alias. This is why the whitelist holds alias names such as Description
                // and RemainingQty rather than table column names.
                string sortColumn = dbProvider == "MSSQL"
                    ? $"[{sortBy}]"
                    : $"\"{sortBy}\"";

                // Build the UNION query with parameterized WHERE clauses
                string unionQuery = dbProvider == "MSSQL"
                    ? BuildMssqlUnionQuery(itemCodes, cardCode, warehouse, dateFrom, dateTo)
                    : BuildHanaUnionQuery(itemCodes, cardCode, warehouse, dateFrom, dateTo);

                // Holds the sales order branch parameters (a_) followed by the invoice branch ones
                // (b_), matching the placeholders the filter builders wrote into unionQuery.
                List<object> allParams = BuildAllParameters(dbProvider, itemCodes, cardCode, dateFrom, dateTo, warehouse);

                // Paging: OFFSET/FETCH for MSSQL
                // For HANA: LIMIT/OFFSET
                string finalQuery;
                // The count wraps the same union without ORDER BY or paging, so TotalCount covers
                // every filtered row from both branches, not just the page.
                string countQuery;

                if (dbProvider == "MSSQL")
                {
                    // SQL Server requires an ORDER BY for OFFSET/FETCH. Placed after the second
                    // SELECT, it sorts the combined rows of both branches, not just the invoice
                    // rows.
                    finalQuery = $@"{unionQuery}
                        ORDER BY {sortColumn} {direction}
                        OFFSET {skip} ROWS FETCH NEXT {top} ROWS ONLY";
                    // SQL Server needs an alias on the derived table, hence countQuery after the
                    // closing parenthesis. TotalCount is the name read back from countResult
                    // below.
                    countQuery = $@"SELECT COUNT(*) AS [TotalCount] FROM (
                        {unionQuery}
                    ) countQuery";
                }
                else
                {
                    // The HANA-style form puts the row count first: top=50 and skip=100 become
                    // LIMIT 50 OFFSET 100.
                    finalQuery = $@"{unionQuery}
                        ORDER BY {sortColumn} {direction}
                        LIMIT {top} OFFSET {skip}";
                    // Same count wrapper as the MSSQL branch, with the column alias in double
                    // quotes.
                    countQuery = $@"SELECT COUNT(*) AS ""TotalCount"" FROM (
                        {unionQuery}
                    ) countQuery";
                }

                // For count query, we need the same parameters (not top/skip)
                // Since the union query already has all filter params, count uses them too
                var countParameters = BuildAllParameters(dbProvider, itemCodes, cardCode, dateFrom, dateTo, warehouse);

                // The page query runs first, mapped by column name onto the DTO. AsNoTracking
                // keeps the results out of the change tracker.
                var items = await beasContext.Database
                    .SqlQueryRaw<SalesOrderToProductionDto>(finalQuery, allParams.ToArray())
                    .AsNoTracking()
                    .ToListAsync(ct);

                // The count is a separate round trip after the page query and uses its own freshly
                // built parameter list.
                var countResult = await beasContext.Database
                    .SqlQueryRaw<CountResult>(countQuery, countParameters.ToArray())
                    .AsNoTracking()
                    .ToListAsync(ct);

                // An empty count result gives TotalCount 0 instead of throwing.
                return new SalesOrderToProductionResponseDto
                {
                    Items = items,
                    TotalCount = countResult.FirstOrDefault()?.TotalCount ?? 0
                };
            }
            catch (Exception ex)
            {
                // An OperationCanceledException raised through ct is logged here at error level
                // like any other failure.
                logger.LogError(ex, "Error loading sales order to production orders");
                // The bare throw rethrows the same exception with its original stack trace, so
                // callers still see the failure.
                throw;
            }
        }

        /// <summary>
        /// Builds the parameters for both branches in a fixed order: dateFrom, dateTo, item codes
        /// by index, cardCode, warehouse. The first pass uses the a_ prefix and the second repeats
        /// it with b_, because each half of the union refers to its own names. Each condition
        /// mirrors one in the filter builders; if one side changes alone, a placeholder loses its
        /// parameter. Example: two item codes plus a card code give a_itemCode0, a_itemCode1,
        /// a_cardCode, b_itemCode0, b_itemCode1, b_cardCode.
        /// </summary>
        private List<object> BuildAllParameters(string dbProvider, string[] itemCodes, string cardCode,
            DateTime? dateFrom, DateTime? dateTo, string warehouse)
        {
            var parameters = new List<object>();

            // SO branch params
            if (dateFrom.HasValue)
                parameters.Add(Formatters.SetQueryParameter(dbProvider, "a_dateFrom", dateFrom.Value));
            if (dateTo.HasValue)
                parameters.Add(Formatters.SetQueryParameter(dbProvider, "a_dateTo", dateTo.Value));
            // The property pattern is false for both null and an empty array, so neither adds item
            // parameters; the filter builders use the same test.
            if (itemCodes is { Length: > 0 })
            {
                // The index becomes part of the name, so codes map to a_itemCode0 through
                // a_itemCode(n-1) in array order. This is the same numbering the filter builders
                // use for their IN list.
                for (int i = 0; i < itemCodes.Length; i++)
                {
                    // Values are trimmed here, while the filter text depends only on the count, so
                    // " A100 " is compared as A100.
                    parameters.Add(Formatters.SetQueryParameter(dbProvider, $"a_itemCode{i}", itemCodes[i].Trim()));
                }
            }
            // Uses the same whitespace test as the filter builders, so a cardCode of spaces adds
            // neither a parameter nor a condition.
            if (!string.IsNullOrWhiteSpace(cardCode))
                parameters.Add(Formatters.SetQueryParameter(dbProvider, "a_cardCode", cardCode.Trim()));
            // Trimmed like cardCode; a blank warehouse adds nothing.
            if (!string.IsNullOrWhiteSpace(warehouse))
                parameters.Add(Formatters.SetQueryParameter(dbProvider, "a_warehouse", warehouse.Trim()));

            // INV branch params
            if (dateFrom.HasValue)
                parameters.Add(Formatters.SetQueryParameter(dbProvider, "b_dateFrom", dateFrom.Value));
            if (dateTo.HasValue)
                parameters.Add(Formatters.SetQueryParameter(dbProvider, "b_dateTo", dateTo.Value));
            // Item codes are repeated with b_ names so the invoice branch filters by the same list
            // as the sales order branch.
            if (itemCodes is { Length: > 0 })
            {
                for (int i = 0; i < itemCodes.Length; i++)
                {
                    parameters.Add(Formatters.SetQueryParameter(dbProvider, $"b_itemCode{i}", itemCodes[i].Trim()));
                }
            }
            // Keeps the order and conditions of the a_ pass; the two passes must stay identical
            // apart from the prefix.
            if (!string.IsNullOrWhiteSpace(cardCode))
                parameters.Add(Formatters.SetQueryParameter(dbProvider, "b_cardCode", cardCode.Trim()));
            if (!string.IsNullOrWhiteSpace(warehouse))
                parameters.Add(Formatters.SetQueryParameter(dbProvider, "b_warehouse", warehouse.Trim()));

            // Empty when no filter is set, in which case both queries run without parameters.
            return parameters;
        }

        /// <summary>
        /// Builds the SQL Server text: one SELECT over sales order lines (Source 'K') and one over
        /// invoice lines (Source 'V'), joined by UNION ALL, which keeps duplicates. UNION ALL
        /// matches columns by position, so both SELECTs must list the same columns in the same
        /// order with compatible types. The first SELECT's aliases name the result columns used for
        /// sorting and DTO mapping.
        /// </summary>
        private string BuildMssqlUnionQuery(string[] itemCodes, string cardCode, string warehouse, DateTime? dateFrom, DateTime? dateTo)
        {
            // Fragments are built up front and spliced at the end of each WHERE clause. Each one
            // starts with " AND", so an empty fragment still leaves a valid WHERE.
            string soFilters = BuildMssqlSoFilters(itemCodes, cardCode, warehouse, dateFrom, dateTo);
            // The invoice fragment uses b_ placeholders, so the two branches never share a
            // parameter name.
            string invFilters = BuildMssqlInvFilters(itemCodes, cardCode, warehouse, dateFrom, dateTo);

            // A line qualifies when it is open, its header is confirmed, and its item has
            // PrcrmntMtd 'M', a TreeType outside S, T and A, and U_dispo 'A'; the INNER JOIN on
            // OITM drops any other line. The invoice half also requires UpdInvnt 'C' and
            // InvntSttus other than 'C'. RemainingQty subtracts reservations when
            // reservation_disable is 'N' or absent, auftr_link is not 'N' and the item is an
            // inventory item. Otherwise it subtracts open BEAS_FTPOS quantities: OpenInvQty 100,
            // U_von_lag 10, MENGE 50 with GEL_MENGE 20, AUSSCHUSS 5 gives 100-10-30+5=65.
            return $@"
                -- Sales Orders (Source = 'K')
                SELECT
                    line.[DocEntry]                                     AS [DocEntry],
                    CAST(line.[LineNum] AS INT)                           AS [LineNum],
                    header.[DocNum]                                     AS [DocNum],
                    CAST(header.[ObjType] AS NVARCHAR(20))              AS [ObjType],
                    header.[CreateDate]                                 AS [CreateDate],
                    ISNULL(header.[CardCode], '')                       AS [CardCode],
                    ISNULL(header.[CardName], '')                       AS [CardName],
                    ISNULL(line.[ItemCode], '')                         AS [ItemCode],
                    ISNULL(line.[Dscription], '')                       AS [Description],
                    ISNULL(line.[Quantity], 0) + 0.0000                 AS [Quantity],
                    ISNULL(line.[OpenCreQty], 0)                        AS [OpenQty],
                    /* restmenge: reservation system vs work-order based */
                    CASE
                        WHEN ISNULL(s0.[INHALT], 'N') = 'N'
                         AND ISNULL(s1.[INHALT], 'N') <> 'N'
                         AND ISNULL([OITM].[InvntItem], 'Y') = 'Y'
                        THEN line.[OpenInvQty]
                             - ISNULL((SELECT SUM([Quantity]) FROM [BEAS_RESERVATION_LINE]
                                       WHERE [RESERVATIONTYPE] <> 'A' AND [BASE_TYPE] = '17'
                                         AND [BASE_DOCENTRY] = line.[DocEntry]
                                         AND [BASE_LINENUM2] = line.[LineNum]), 0)
                        ELSE
                            CASE WHEN ISNULL([OITM].[InvntItem], 'Y') = 'Y'
                            THEN line.[OpenInvQty] - ISNULL(line.[U_von_lag], 0)
                                 - ISNULL((SELECT SUM(f1.[MENGE] - ISNULL(f1.[GEL_MENGE], 0))
                                           FROM [BEAS_FTPOS] f1
                                           WHERE f1.[BaseType] = 'K' AND f1.[DocEntry] = line.[DocEntry]
                                             AND f1.[BaseLine] = line.[LineNum]
                                             AND ISNULL(f1.[STUFE], 0) = 0
                                             AND ISNULL(f1.[ABGKZ], 'N') = 'N'), 0)
                                 + ISNULL((SELECT SUM(r.[AUSSCHUSS])
                                           FROM [BEAS_FTSTL] r
                                           WHERE r.[BaseType] = 'K' AND r.[BASEDOCENTRY] = header.[DocEntry]
                                             AND r.[BaseLine] = line.[LineNum]), 0)
                            ELSE line.[Quantity] * line.[NumPerMsr] - ISNULL(line.[U_von_lag], 0)
                                 - ISNULL((SELECT SUM(f1.[MENGE])
                                           FROM [BEAS_FTPOS] f1
                                           WHERE f1.[BaseType] = 'K' AND f1.[DocEntry] = line.[DocEntry]
                                             AND f1.[BaseLine] = line.[LineNum]
                                             AND ISNULL(f1.[STUFE], 0) = 0), 0)
                            END
                    END                                                 AS [RemainingQty],
                    line.[ShipDate]                                     AS [ShipDate],
                    ISNULL(line.[WhsCode], '')                          AS [Warehouse],
                    ISNULL([OWHS].[WhsName], '')                        AS [WarehouseName],
                    'K'                                                 AS [Source],
                    ISNULL([OITM].[OnHand], 0)                          AS [OnHand],
                    ISNULL([OITM].[OnOrder], 0)                         AS [OnOrder],
                    ISNULL([OITM].[IsCommited], 0)                      AS [IsCommitted],
                    ISNULL([OITM].[InvntryUom], '')                     AS [UoM],
                    ISNULL(line.[U_beas_ver], '')                        AS [Version],
                    ISNULL(line.[Project], '')                           AS [Project],
                    CAST(line.[VisOrder] + 1 AS INT)                      AS [Position],
                    ISNULL(CAST(line.[U_beas_vri] AS NVARCHAR(50)), '')   AS [VRI],
                    ISNULL(line.[U_beas_shortvariant], '')               AS [ShortVariant],
                    ISNULL(header.[NumAtCard], '')                       AS [NumAtCard],
                    ISNULL((SELECT [OnHand] FROM [OITW]
                            WHERE [OITW].[ItemCode] = [OITM].[ItemCode]
                              AND [OITW].[WhsCode] = line.[WhsCode]), 0) AS [OrderOnHand],
                    ISNULL([OITM].[U_din], '')                          AS [DrawingNumber],
                    CAST(ISNULL([OITM].[ItmsGrpCod], 0) AS INT)          AS [ItmsGrpCod],
                    ISNULL(s2.[INHALT], '')                              AS [OrderType],
                    ISNULL([OBPL].[BPLName], '')                         AS [BranchName]
                FROM [RDR1] line
                INNER JOIN [ORDR] header ON header.[DocEntry] = line.[DocEntry] AND header.[Confirmed] = 'Y'
                INNER JOIN [OITM] ON [OITM].[ItemCode] = line.[ItemCode]
                    AND [OITM].[PrcrmntMtd] = 'M'
                    AND [OITM].[TreeType] NOT IN ('S', 'T', 'A')
                    AND [OITM].[U_dispo] = 'A'
                LEFT JOIN [OWHS] ON [OWHS].[WhsCode] = line.[WhsCode]
                LEFT JOIN [OBPL] ON [OBPL].[BPLId] = [OWHS].[BPLid]
                LEFT JOIN [BEAS_SYS_SETUP] s0 ON s0.[BENUTZER] = '' AND s0.[VARIABLE_ID] = 'reservation_disable'
                LEFT JOIN [BEAS_SYS_SETUP] s1 ON s1.[BENUTZER] = '' AND s1.[VARIABLE_ID] = 'auftr_link'
                LEFT JOIN [BEAS_SYS_SETUP] s2 ON s2.[BENUTZER] = '' AND s2.[VARIABLE_ID] = 'auftr_ordertyp'
                WHERE line.[LineStatus] = 'O'
                  {soFilters}

                UNION ALL

                -- AR Invoices (Source = 'V')
                SELECT
                    line.[DocEntry]                                     AS [DocEntry],
                    CAST(line.[LineNum] AS INT)                           AS [LineNum],
                    header.[DocNum]                                     AS [DocNum],
                    CAST(header.[ObjType] AS NVARCHAR(20))              AS [ObjType],
                    header.[CreateDate]                                 AS [CreateDate],
                    ISNULL(header.[CardCode], '')                       AS [CardCode],
                    ISNULL(header.[CardName], '')                       AS [CardName],
                    ISNULL(line.[ItemCode], '')                         AS [ItemCode],
                    ISNULL(line.[Dscription], '')                       AS [Description],
                    ISNULL(line.[Quantity], 0) + 0.0000                 AS [Quantity],
                    ISNULL(line.[OpenQty], 0)                           AS [OpenQty],
                    /* restmenge: reservation system vs work-order based */
                    CASE
                        WHEN ISNULL(s0.[INHALT], 'N') = 'N'
                         AND ISNULL(s1.[INHALT], 'N') <> 'N'
                         AND ISNULL([OITM].[InvntItem], 'Y') = 'Y'
                        THEN line.[OpenInvQty]
                             - ISNULL((SELECT SUM([Quantity]) FROM [BEAS_RESERVATION_LINE]
                                       WHERE [RESERVATIONTYPE] <> 'A' AND [BASE_TYPE] = '13'
                                         AND [BASE_DOCENTRY] = line.[DocEntry]
                                         AND [BASE_LINENUM2] = line.[LineNum]), 0)
                        ELSE
                            CASE WHEN ISNULL([OITM].[InvntItem], 'Y') = 'Y'
                            THEN line.[OpenInvQty] - ISNULL(line.[U_von_lag], 0)
                                 - ISNULL((SELECT SUM(f1.[MENGE] - ISNULL(f1.[GEL_MENGE], 0))
                                           FROM [BEAS_FTPOS] f1
                                           WHERE f1.[BaseType] = 'V' AND f1.[DocEntry] = line.[DocEntry]
                                             AND f1.[BaseLine] = line.[LineNum]
                                             AND ISNULL(f1.[STUFE], 0) = 0
                                             AND ISNULL(f1.[ABGKZ], 'N') = 'N'), 0)
                                 + ISNULL((SELECT SUM(r.[AUSSCHUSS])
                                           FROM [BEAS_FTSTL] r
                                           WHERE r.[BaseType] = 'V' AND r.[BASEDOCENTRY] = header.[DocEntry]
                                             AND r.[BaseLine] = line.[LineNum]), 0)
                            ELSE line.[Quantity] * line.[NumPerMsr] - ISNULL(line.[U_von_lag], 0)
                                 - ISNULL((SELECT SUM(f1.[MENGE])
                                           FROM [BEAS_FTPOS] f1
                                           WHERE f1.[BaseType] = 'V' AND f1.[DocEntry] = line.[DocEntry]
                                             AND f1.[BaseLine] = line.[LineNum]
                                             AND ISNULL(f1.[STUFE], 0) = 0), 0)
                            END
                    END                                                 AS [RemainingQty],
                    line.[ShipDate]                                     AS [ShipDate],
                    ISNULL(line.[WhsCode], '')                          AS [Warehouse],
                    ISNULL([OWHS].[WhsName], '')                        AS [WarehouseName],
                    'V'                                                 AS [Source],
                    ISNULL([OITM].[OnHand], 0)                          AS [OnHand],
                    ISNULL([OITM].[OnOrder], 0)                         AS [OnOrder],
                    ISNULL([OITM].[IsCommited], 0)                      AS [IsCommitted],
                    ISNULL([OITM].[InvntryUom], '')                     AS [UoM],
                    ISNULL(line.[U_beas_ver], '')                        AS [Version],
                    ISNULL(line.[Project], '')                           AS [Project],
                    CAST(line.[VisOrder] + 1 AS INT)                      AS [Position],
                    ISNULL(CAST(line.[U_beas_vri] AS NVARCHAR(50)), '')   AS [VRI],
                    ISNULL(line.[U_beas_shortvariant], '')               AS [ShortVariant],
                    ISNULL(header.[NumAtCard], '')                       AS [NumAtCard],
                    ISNULL((SELECT [OnHand] FROM [OITW]
                            WHERE [OITW].[ItemCode] = [OITM].[ItemCode]
                              AND [OITW].[WhsCode] = line.[WhsCode]), 0) AS [OrderOnHand],
                    ISNULL([OITM].[U_din], '')                          AS [DrawingNumber],
                    CAST(ISNULL([OITM].[ItmsGrpCod], 0) AS INT)          AS [ItmsGrpCod],
                    ISNULL(s2.[INHALT], '')                              AS [OrderType],
                    ISNULL([OBPL].[BPLName], '')                         AS [BranchName]
                FROM [INV1] line
                INNER JOIN [OINV] header ON header.[DocEntry] = line.[DocEntry] AND header.[Confirmed] = 'Y'
                INNER JOIN [OITM] ON [OITM].[ItemCode] = line.[ItemCode]
                    AND [OITM].[PrcrmntMtd] = 'M'
                    AND [OITM].[TreeType] NOT IN ('S', 'T', 'A')
                    AND [OITM].[U_dispo] = 'A'
                LEFT JOIN [OWHS] ON [OWHS].[WhsCode] = line.[WhsCode]
                LEFT JOIN [OBPL] ON [OBPL].[BPLId] = [OWHS].[BPLid]
                LEFT JOIN [BEAS_SYS_SETUP] s0 ON s0.[BENUTZER] = '' AND s0.[VARIABLE_ID] = 'reservation_disable'
                LEFT JOIN [BEAS_SYS_SETUP] s1 ON s1.[BENUTZER] = '' AND s1.[VARIABLE_ID] = 'auftr_link'
                LEFT JOIN [BEAS_SYS_SETUP] s2 ON s2.[BENUTZER] = '' AND s2.[VARIABLE_ID] = 'auftr_ordertyp'
                WHERE header.[UpdInvnt] = 'C'
                  AND line.[LineStatus] = 'O'
                  AND line.[InvntSttus] <> 'C'
                  {invFilters}";
        }

        private string BuildMssqlSoFilters(string[] itemCodes, string cardCode, string warehouse, DateTime? dateFrom, DateTime? dateTo)
        {
            global::System.Text.StringBuilder filters = new();
            if (dateFrom.HasValue)
                filters.Append(" AND line.[ShipDate] >= @a_dateFrom");
            if (dateTo.HasValue)
                filters.Append(" AND line.[ShipDate] <= @a_dateTo");

            // Null and empty arrays both skip the item condition, matching the test in
            // BuildAllParameters.
            if (itemCodes is { Length: > 0 })
            {
                // A single code uses plain equality on a_itemCode0, the only item parameter
                // created for that case.
                if (itemCodes.Length == 1)
                {
                    filters.Append(" AND line.[ItemCode] = @a_itemCode0");
                }
                else
                {
                    // Names are derived from the array length alone, e.g. three codes give IN
                    // (@a_itemCode0, @a_itemCode1, @a_itemCode2). The values are bound by
                    // BuildAllParameters.
                    IEnumerable<string> paramNames = Enumerable.Range(0, itemCodes.Length).Select(i => $"@a_itemCode{i}");
                    filters.Append($" AND line.[ItemCode] IN ({string.Join(", ", paramNames)})");
                }
            }

            if (!string.IsNullOrWhiteSpace(cardCode))
                filters.Append(" AND header.[CardCode] = @a_cardCode");

            if (!string.IsNullOrWhiteSpace(warehouse))
                filters.Append(" AND line.[WhsCode] = @a_warehouse");

            // Returns an empty string when no filter applies, leaving only LineStatus = 'O' in the
            // sales order WHERE.
            return filters.ToString();
        }

        private string BuildMssqlInvFilters(string[] itemCodes, string cardCode, string warehouse, DateTime? dateFrom, DateTime? dateTo)
        {
            global::System.Text.StringBuilder filters = new();
            if (dateFrom.HasValue)
                filters.Append(" AND line.[ShipDate] >= @b_dateFrom");
            if (dateTo.HasValue)
                filters.Append(" AND line.[ShipDate] <= @b_dateTo");

            if (itemCodes is { Length: > 0 })
            {
                if (itemCodes.Length == 1)
                {
                    filters.Append(" AND line.[ItemCode] = @b_itemCode0");
                }
                else
                {
                    // For two codes this produces IN (@b_itemCode0, @b_itemCode1).
                    IEnumerable<string> paramNames = Enumerable.Range(0, itemCodes.Length).Select(i => $"@b_itemCode{i}");
                    filters.Append($" AND line.[ItemCode] IN ({string.Join(", ", paramNames)})");
                }
            }

            if (!string.IsNullOrWhiteSpace(cardCode))
                filters.Append(" AND header.[CardCode] = @b_cardCode");

            if (!string.IsNullOrWhiteSpace(warehouse))
                filters.Append(" AND line.[WhsCode] = @b_warehouse");

            // Returns an empty string when nothing is filtered, leaving the invoice WHERE with its
            // three fixed conditions.
            return filters.ToString();
        }

        /// <summary>
        /// Columns mean the same as in the MSSQL text. Position is VisOrder plus one, so a line
        /// with VisOrder 0 shows as 1. OrderOnHand is the item's OnHand in the line's own warehouse
        /// from OITW, or 0 when that row is missing. The setup joins s0, s1 and s2 read
        /// reservation_disable, auftr_link and auftr_ordertyp, and s2 feeds OrderType.
        /// </summary>
        private string BuildHanaUnionQuery(string[] itemCodes, string cardCode, string warehouse, DateTime? dateFrom, DateTime? dateTo)
        {
            // Same split as the MSSQL builder: fragments are computed first and appended to each
            // WHERE, here with colon placeholders.
            string soFilters = BuildHanaSoFilters(itemCodes, cardCode, warehouse, dateFrom, dateTo);
            string invFilters = BuildHanaInvFilters(itemCodes, cardCode, warehouse, dateFrom, dateTo);

            // The same two SELECTs as the MSSQL text in HANA syntax: double-quoted identifiers,
            // COALESCE instead of ISNULL, and :name placeholders. User fields differ in name: this
            // text reads U_beas_von_lag, U_beas_din and U_beas_dispo where the MSSQL text reads
            // U_von_lag, U_din and U_dispo. For items whose InvntItem is not 'Y', RemainingQty is
            // Quantity × NumPerMsr minus U_beas_von_lag minus all level-0 FTPOS MENGE, e.g. 4 × 10
            // − 0 − 15 = 25. The column list and order must match the MSSQL text so the DTO maps
            // alike for either provider.
            return $@"
                -- Sales Orders (Source = 'K')
                SELECT
                    line.""DocEntry""                                     AS ""DocEntry"",
                    CAST(line.""LineNum"" AS INT)                           AS ""LineNum"",
                    header.""DocNum""                                     AS ""DocNum"",
                    CAST(header.""ObjType"" AS NVARCHAR(20))              AS ""ObjType"",
                    header.""CreateDate""                                 AS ""CreateDate"",
                    COALESCE(header.""CardCode"", '')                     AS ""CardCode"",
                    COALESCE(header.""CardName"", '')                     AS ""CardName"",
                    COALESCE(line.""ItemCode"", '')                       AS ""ItemCode"",
                    COALESCE(line.""Dscription"", '')                     AS ""Description"",
                    COALESCE(line.""Quantity"", 0) + 0.0000               AS ""Quantity"",
                    COALESCE(line.""OpenCreQty"", 0)                      AS ""OpenQty"",
                    CASE
                        WHEN COALESCE(s0.""INHALT"", 'N') = 'N'
                         AND COALESCE(s1.""INHALT"", 'N') <> 'N'
                         AND COALESCE(""OITM"".""InvntItem"", 'Y') = 'Y'
                        THEN line.""OpenInvQty""
                             - COALESCE((SELECT SUM(""Quantity"") FROM ""BEAS_RESERVATION_LINE""
                                         WHERE ""RESERVATIONTYPE"" <> 'A' AND ""BASE_TYPE"" = '17'
                                           AND ""BASE_DOCENTRY"" = line.""DocEntry""
                                           AND ""BASE_LINENUM2"" = line.""LineNum""), 0)
                        ELSE
                            CASE WHEN COALESCE(""OITM"".""InvntItem"", 'Y') = 'Y'
                            THEN line.""OpenInvQty"" - COALESCE(line.""U_beas_von_lag"", 0)
                                 - COALESCE((SELECT SUM(f1.""MENGE"" - COALESCE(f1.""GEL_MENGE"", 0))
                                             FROM ""BEAS_FTPOS"" f1
                                             WHERE f1.""BaseType"" = 'K' AND f1.""DocEntry"" = line.""DocEntry""
                                               AND f1.""BaseLine"" = line.""LineNum""
                                               AND COALESCE(f1.""STUFE"", 0) = 0
                                               AND COALESCE(f1.""ABGKZ"", 'N') = 'N'), 0)
                                 + COALESCE((SELECT SUM(r.""AUSSCHUSS"")
                                             FROM ""BEAS_FTSTL"" r
                                             WHERE r.""BaseType"" = 'K' AND r.""BASEDOCENTRY"" = header.""DocEntry""
                                               AND r.""BaseLine"" = line.""LineNum""), 0)
                            ELSE line.""Quantity"" * line.""NumPerMsr"" - COALESCE(line.""U_beas_von_lag"", 0)
                                 - COALESCE((SELECT SUM(f1.""MENGE"")
                                             FROM ""BEAS_FTPOS"" f1
                                             WHERE f1.""BaseType"" = 'K' AND f1.""DocEntry"" = line.""DocEntry""
                                               AND f1.""BaseLine"" = line.""LineNum""
                                               AND COALESCE(f1.""STUFE"", 0) = 0), 0)
                            END
                    END                                                 AS ""RemainingQty"",
                    line.""ShipDate""                                     AS ""ShipDate"",
                    COALESCE(line.""WhsCode"", '')                        AS ""Warehouse"",
                    COALESCE(""OWHS"".""WhsName"", '')                    AS ""WarehouseName"",
                    'K'                                                 AS ""Source"",
                    COALESCE(""OITM"".""OnHand"", 0)                      AS ""OnHand"",
                    COALESCE(""OITM"".""OnOrder"", 0)                     AS ""OnOrder"",
                    COALESCE(""OITM"".""IsCommited"", 0)                  AS ""IsCommitted"",
                    COALESCE(""OITM"".""InvntryUom"", '')                 AS ""UoM"",
                    COALESCE(line.""U_beas_ver"", '')                     AS ""Version"",
                    COALESCE(line.""Project"", '')                        AS ""Project"",
                    CAST(line.""VisOrder"" + 1 AS INT)                      AS ""Position"",
                    COALESCE(CAST(line.""U_beas_vri"" AS NVARCHAR(50)), '')  AS ""VRI"",
                    COALESCE(line.""U_beas_shortvariant"", '')            AS ""ShortVariant"",
                    COALESCE(header.""NumAtCard"", '')                    AS ""NumAtCard"",
                    COALESCE((SELECT ""OnHand"" FROM ""OITW""
                              WHERE ""OITW"".""ItemCode"" = ""OITM"".""ItemCode""
                                AND ""OITW"".""WhsCode"" = line.""WhsCode""), 0) AS ""OrderOnHand"",
                    COALESCE(""OITM"".""U_beas_din"", '')                 AS ""DrawingNumber"",
                    CAST(COALESCE(""OITM"".""ItmsGrpCod"", 0) AS INT)      AS ""ItmsGrpCod"",
                    COALESCE(s2.""INHALT"", '')                           AS ""OrderType"",
                    COALESCE(""OBPL"".""BPLName"", '')                    AS ""BranchName""
                FROM ""RDR1"" line
                INNER JOIN ""ORDR"" header ON header.""DocEntry"" = line.""DocEntry"" AND header.""Confirmed"" = 'Y'
                INNER JOIN ""OITM"" ON ""OITM"".""ItemCode"" = line.""ItemCode""
                    AND ""OITM"".""PrcrmntMtd"" = 'M'
                    AND ""OITM"".""TreeType"" NOT IN ('S', 'T', 'A')
                    AND ""OITM"".""U_beas_dispo"" = 'A'
                LEFT JOIN ""OWHS"" ON ""OWHS"".""WhsCode"" = line.""WhsCode""
                LEFT JOIN ""OBPL"" ON ""OBPL"".""BPLId"" = ""OWHS"".""BPLid""
                LEFT JOIN ""BEAS_SYS_SETUP"" s0 ON s0.""BENUTZER"" = '' AND s0.""VARIABLE_ID"" = 'reservation_disable'
                LEFT JOIN ""BEAS_SYS_SETUP"" s1 ON s1.""BENUTZER"" = '' AND s1.""VARIABLE_ID"" = 'auftr_link'
                LEFT JOIN ""BEAS_SYS_SETUP"" s2 ON s2.""BENUTZER"" = '' AND s2.""VARIABLE_ID"" = 'auftr_ordertyp'
                WHERE line.""LineStatus"" = 'O'
                  {soFilters}

                UNION ALL

                -- AR Invoices (Source = 'V')
                SELECT
                    line.""DocEntry""                                     AS ""DocEntry"",
                    CAST(line.""LineNum"" AS INT)                           AS ""LineNum"",
                    header.""DocNum""                                     AS ""DocNum"",
                    CAST(header.""ObjType"" AS NVARCHAR(20))              AS ""ObjType"",
                    header.""CreateDate""                                 AS ""CreateDate"",
                    COALESCE(header.""CardCode"", '')                     AS ""CardCode"",
                    COALESCE(header.""CardName"", '')                     AS ""CardName"",
                    COALESCE(line.""ItemCode"", '')                       AS ""ItemCode"",
                    COALESCE(line.""Dscription"", '')                     AS ""Description"",
                    COALESCE(line.""Quantity"", 0) + 0.0000               AS ""Quantity"",
                    COALESCE(line.""OpenQty"", 0)                         AS ""OpenQty"",
                    CASE
                        WHEN COALESCE(s0.""INHALT"", 'N') = 'N'
                         AND COALESCE(s1.""INHALT"", 'N') <> 'N'
                         AND COALESCE(""OITM"".""InvntItem"", 'Y') = 'Y'
                        THEN line.""OpenInvQty""
                             - COALESCE((SELECT SUM(""Quantity"") FROM ""BEAS_RESERVATION_LINE""
                                         WHERE ""RESERVATIONTYPE"" <> 'A' AND ""BASE_TYPE"" = '13'
                                           AND ""BASE_DOCENTRY"" = line.""DocEntry""
                                           AND ""BASE_LINENUM2"" = line.""LineNum""), 0)
                        ELSE
                            CASE WHEN COALESCE(""OITM"".""InvntItem"", 'Y') = 'Y'
                            THEN line.""OpenInvQty"" - COALESCE(line.""U_beas_von_lag"", 0)
                                 - COALESCE((SELECT SUM(f1.""MENGE"" - COALESCE(f1.""GEL_MENGE"", 0))
                                             FROM ""BEAS_FTPOS"" f1
                                             WHERE f1.""BaseType"" = 'V' AND f1.""DocEntry"" = line.""DocEntry""
                                               AND f1.""BaseLine"" = line.""LineNum""
                                               AND COALESCE(f1.""STUFE"", 0) = 0
                                               AND COALESCE(f1.""ABGKZ"", 'N') = 'N'), 0)
                                 + COALESCE((SELECT SUM(r.""AUSSCHUSS"")
                                             FROM ""BEAS_FTSTL"" r
                                             WHERE r.""BaseType"" = 'V' AND r.""BASEDOCENTRY"" = header.""DocEntry""
                                               AND r.""BaseLine"" = line.""LineNum""), 0)
                            ELSE line.""Quantity"" * line.""NumPerMsr"" - COALESCE(line.""U_beas_von_lag"", 0)
                                 - COALESCE((SELECT SUM(f1.""MENGE"")
                                             FROM ""BEAS_FTPOS"" f1
                                             WHERE f1.""BaseType"" = 'V' AND f1.""DocEntry"" = line.""DocEntry""
                                               AND f1.""BaseLine"" = line.""LineNum""
                                               AND COALESCE(f1.""STUFE"", 0) = 0), 0)
                            END
                    END                                                 AS ""RemainingQty"",
                    line.""ShipDate""                                     AS ""ShipDate"",
                    COALESCE(line.""WhsCode"", '')                        AS ""Warehouse"",
                    COALESCE(""OWHS"".""WhsName"", '')                    AS ""WarehouseName"",
                    'V'                                                 AS ""Source"",
                    COALESCE(""OITM"".""OnHand"", 0)                      AS ""OnHand"",
                    COALESCE(""OITM"".""OnOrder"", 0)                     AS ""OnOrder"",
                    COALESCE(""OITM"".""IsCommited"", 0)                  AS ""IsCommitted"",
                    COALESCE(""OITM"".""InvntryUom"", '')                 AS ""UoM"",
                    COALESCE(line.""U_beas_ver"", '')                     AS ""Version"",
                    COALESCE(line.""Project"", '')                        AS ""Project"",
                    CAST(line.""VisOrder"" + 1 AS INT)                      AS ""Position"",
                    COALESCE(CAST(line.""U_beas_vri"" AS NVARCHAR(50)), '')  AS ""VRI"",
                    COALESCE(line.""U_beas_shortvariant"", '')            AS ""ShortVariant"",
                    COALESCE(header.""NumAtCard"", '')                    AS ""NumAtCard"",
                    COALESCE((SELECT ""OnHand"" FROM ""OITW""
                              WHERE ""OITW"".""ItemCode"" = ""OITM"".""ItemCode""
                                AND ""OITW"".""WhsCode"" = line.""WhsCode""), 0) AS ""OrderOnHand"",
                    COALESCE(""OITM"".""U_beas_din"", '')                 AS ""DrawingNumber"",
                    CAST(COALESCE(""OITM"".""ItmsGrpCod"", 0) AS INT)      AS ""ItmsGrpCod"",
                    COALESCE(s2.""INHALT"", '')                           AS ""OrderType"",
                    COALESCE(""OBPL"".""BPLName"", '')                    AS ""BranchName""
                FROM ""INV1"" line
                INNER JOIN ""OINV"" header ON header.""DocEntry"" = line.""DocEntry"" AND header.""Confirmed"" = 'Y'
                INNER JOIN ""OITM"" ON ""OITM"".""ItemCode"" = line.""ItemCode""
                    AND ""OITM"".""PrcrmntMtd"" = 'M'
                    AND ""OITM"".""TreeType"" NOT IN ('S', 'T', 'A')
                    AND ""OITM"".""U_beas_dispo"" = 'A'
                LEFT JOIN ""OWHS"" ON ""OWHS"".""WhsCode"" = line.""WhsCode""
                LEFT JOIN ""OBPL"" ON ""OBPL"".""BPLId"" = ""OWHS"".""BPLid""
                LEFT JOIN ""BEAS_SYS_SETUP"" s0 ON s0.""BENUTZER"" = '' AND s0.""VARIABLE_ID"" = 'reservation_disable'
                LEFT JOIN ""BEAS_SYS_SETUP"" s1 ON s1.""BENUTZER"" = '' AND s1.""VARIABLE_ID"" = 'auftr_link'
                LEFT JOIN ""BEAS_SYS_SETUP"" s2 ON s2.""BENUTZER"" = '' AND s2.""VARIABLE_ID"" = 'auftr_ordertyp'
                WHERE header.""UpdInvnt"" = 'C'
                  AND line.""LineStatus"" = 'O'
                  AND line.""InvntSttus"" <> 'C'
                  {invFilters}";
        }

        /// <summary>
        /// HANA form of BuildMssqlSoFilters: the same conditions in the same order, with
        /// double-quoted columns and :a_ placeholders.
        /// </summary>
        private string BuildHanaSoFilters(string[] itemCodes, string cardCode, string warehouse, DateTime? dateFrom, DateTime? dateTo)
        {
            global::System.Text.StringBuilder filters = new();
            if (dateFrom.HasValue)
                filters.Append(" AND line.\"ShipDate\" >= :a_dateFrom");
            if (dateTo.HasValue)
                filters.Append(" AND line.\"ShipDate\" <= :a_dateTo");

            // Null or empty arrays add no item condition, consistent with the parameter builder.
            if (itemCodes is { Length: > 0 })
            {
                if (itemCodes.Length == 1)
                {
                    filters.Append(" AND line.\"ItemCode\" = :a_itemCode0");
                }
                else
                {
                    // Colon-prefixed names must match the a_ parameter names created in
                    // BuildAllParameters, index for index.
                    IEnumerable<string> paramNames = Enumerable.Range(0, itemCodes.Length).Select(i => $":a_itemCode{i}");
                    filters.Append($" AND line.\"ItemCode\" IN ({string.Join(", ", paramNames)})");
                }
            }

            if (!string.IsNullOrWhiteSpace(cardCode))
                filters.Append(" AND header.\"CardCode\" = :a_cardCode");

            if (!string.IsNullOrWhiteSpace(warehouse))
                filters.Append(" AND line.\"WhsCode\" = :a_warehouse");

            // Empty when no filter is given, leaving only the open-line condition.
            return filters.ToString();
        }

        /// <summary>
        /// HANA form of the invoice filters with :b_ placeholders. Its conditions must equal those
        /// of BuildHanaSoFilters so both halves of the union filter alike.
        /// </summary>
        private string BuildHanaInvFilters(string[] itemCodes, string cardCode, string warehouse, DateTime? dateFrom, DateTime? dateTo)
        {
            global::System.Text.StringBuilder filters = new();
            if (dateFrom.HasValue)
                filters.Append(" AND line.\"ShipDate\" >= :b_dateFrom");
            if (dateTo.HasValue)
                filters.Append(" AND line.\"ShipDate\" <= :b_dateTo");

            if (itemCodes is { Length: > 0 })
            {
                if (itemCodes.Length == 1)
                {
                    filters.Append(" AND line.\"ItemCode\" = :b_itemCode0");
                }
                else
                {
                    // Two codes give IN (:b_itemCode0, :b_itemCode1), matching the second-pass
                    // names in BuildAllParameters.
                    IEnumerable<string> paramNames = Enumerable.Range(0, itemCodes.Length).Select(i => $":b_itemCode{i}");
                    filters.Append($" AND line.\"ItemCode\" IN ({string.Join(", ", paramNames)})");
                }
            }

            if (!string.IsNullOrWhiteSpace(cardCode))
                filters.Append(" AND header.\"CardCode\" = :b_cardCode");

            if (!string.IsNullOrWhiteSpace(warehouse))
                filters.Append(" AND line.\"WhsCode\" = :b_warehouse");

            // Empty when no filters are given, leaving the invoice WHERE with its three fixed
            // conditions.
            return filters.ToString();
        }
    }
}
