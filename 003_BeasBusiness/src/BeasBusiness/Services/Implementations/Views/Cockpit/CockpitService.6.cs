/*
 * Reads cockpit data from a SAP HANA database, opening a new connection from DataAccessor in each
 * method and running its commands one after another on it. GetResources returns the resource rows
 * sorted by warehouse, category and name. GetKpiActual loads master KPI rows and KPI lines for a
 * two-year window and attaches the lines to their master rows in memory. It then sums figures per
 * employee per calendar quarter and turns them into cockpit cards. From those cards it returns a
 * single newest card and a single oldest card.
 */
using BeasBusiness.Models.Cockpit;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json;
using System.Text;
using System.Text.Json;
using BeasBusiness.Services.Repositories;
using BeasBusiness.Services.Repositories.Views;

namespace BeasBusiness.Services.Implementations.Views.Cockpit
{
    public partial class CockpitService : ICockpitRepository
    {
        /// <summary>
        /// Returns every row of CR_RESOURCES in the SQL sort order, with NULL columns read as empty
        /// strings; an empty table gives an empty list.
        /// </summary>
        public async Task<List<ResourceDto>> GetResources()
        {
            // The using declaration disposes the connection when the method returns, after the
            // command and reader blocks have closed.
            using var conn = DataAccessor.getDatabaseConnection();
            var all = new List<ResourceDto>();

            await using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = @"SELECT WHSCODE, CATEGORY, NAME FROM SHEETBEAS.CR_RESOURCES ORDER BY WHSCODE, CATEGORY, NAME";
                await using var r = await cmd.ExecuteReaderAsync();
                while (await r.ReadAsync())
                {
                    all.Add(new ResourceDto
                    {
                        WhsCode = r.IsDBNull(0) ? "" : r.GetString(0),
                        Category = r.IsDBNull(1) ? "" : r.GetString(1),
                        Name = r.IsDBNull(2) ? "" : r.GetString(2)
                    });
                }
            }
            return all;
        }
        /// <summary>
        /// Builds KPI cards from master KPI rows and their KPI lines, then picks one card for the
        /// end of the window and one for its start.
        /// </summary>
        public async Task<KpiPeriodValues> GetKpiActual(CancellationToken cancellationToken)
        {
            using var conn = DataAccessor.getDatabaseConnection();

            var today = DateTime.Today;
            // If today falls in year Y, the window runs from 1 January of Y-1 to 31 December of Y
            // at midnight, and both queries use these bounds.
            var periodBefore = new DateTime(today.Year - 1, 1, 1);
            var periodEnd = new DateTime(today.Year, 12, 31);

            // 1) master_kpi
            var masterKpiRaw = new List<(int Id, int UsageCount, DateTime RecordDate, bool IsDeleted, DateTime? DeletedDate, decimal RecVariablePartPercentage, decimal BaseSalary)>();
            await using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = @"
SELECT
    N_ID,
    N_USAGECOUNT,
    N_RECORDDATE,
    N_ISDELETED,
    N_DELETEDDATE,
    N_RECVARIABLEPARTPERCENTAGE,
    N_BASESALARY
FROM SHEETBEAS.KPI_MASTERKPI
WHERE
    ( N_RECORDDATE >= :periodBefore AND N_RECORDDATE <= :periodEnd )
    AND N_ISDELETED<>1 AND NBESTREMARK = 'KPI-MASTER-KPI'
";
                // The parameter names keep the colon so they match the :periodBefore and
                // :periodEnd placeholders in the SQL text.
                cmd.Parameters.Add(new Sap.Data.Hana.HanaParameter { ParameterName = ":periodBefore", Value = periodBefore });
                cmd.Parameters.Add(new Sap.Data.Hana.HanaParameter { ParameterName = ":periodEnd", Value = periodEnd });

                await using var r = await cmd.ExecuteReaderAsync(cancellationToken);
                while (await r.ReadAsync(cancellationToken))
                {
                    // IsDeleted is true only for the value 1, and the query already excludes those
                    // rows, so it is false in practice; other NULL columns fall back to 0 or null.
                    masterKpiRaw.Add((
                        Id: r.IsDBNull(0) ? 0 : r.GetInt32(0),
                        UsageCount: r.IsDBNull(1) ? 0 : r.GetInt32(1),
                        RecordDate: r.GetDateTime(2),
                        IsDeleted: !r.IsDBNull(3) && r.GetInt32(3) == 1,
                        DeletedDate: r.IsDBNull(4) ? null : r.GetDateTime(4),
                        RecVariablePartPercentage: r.IsDBNull(5) ? 0m : r.GetDecimal(5),
                        BaseSalary: r.IsDBNull(6) ? 0m : r.GetDecimal(6)
                    ));
                }
            }

            // 2) kpi_lines joined
            var kpiLinesRaw = new List<(int EmpId, int KpiId, DateTime? TargetDate)>();
            await using (var cmd = conn.CreateCommand())
            {
                // The WHERE clause tests header columns, so lines whose KPIHEADERID has no
                // matching header fail the filter and are not returned, despite the LEFT JOIN.
                cmd.CommandText = @"
SELECT
    l.N_EMPID,
    l.N_KPIID,
    h.N_TARGETDATE
FROM SHEETBEAS.KPI_KPILINES l
LEFT JOIN SHEETBEAS.KPI_KPIHEADER h ON h.N_ID = l.N_KPIHEADERID
WHERE
    ( N_TARGETDATE >= :periodBefore AND N_TARGETDATE <= :periodEnd )
    AND h.N_ISDELETED<>1
    AND NBESTREMARK = 'KPI-KPI-LINES'
";
                cmd.Parameters.Add(new Sap.Data.Hana.HanaParameter { ParameterName = ":periodBefore", Value = periodBefore });
                cmd.Parameters.Add(new Sap.Data.Hana.HanaParameter { ParameterName = ":periodEnd", Value = periodEnd });

                await using var r = await cmd.ExecuteReaderAsync(cancellationToken);
                while (await r.ReadAsync(cancellationToken))
                {
                    kpiLinesRaw.Add((
                        EmpId: r.IsDBNull(0) ? 0 : r.GetInt32(0),
                        KpiId: r.IsDBNull(1) ? 0 : r.GetInt32(1),
                        TargetDate: r.IsDBNull(2) ? null : r.GetDateTime(2)
                    ));
                }
            }

            // Merge in memory
            var masterKpis = masterKpiRaw.Select(mk => new KpiMasterKpiActualDto
            {
                N_ID = mk.Id,
                N_USAGECOUNT = mk.UsageCount,
                N_RECORDDATE = mk.RecordDate,
                N_ISDELETED = mk.IsDeleted,
                N_DELETEDDATE = mk.DeletedDate,
                N_RECVARIABLEPARTPERCENTAGE = mk.RecVariablePartPercentage,
                N_BASESALARY = mk.BaseSalary,
                KpiLines = kpiLinesRaw
                    .Where(l => l.KpiId == mk.Id)
                    .Select(l => new KpiLineActualDto
                    {
                        N_EMPID = l.EmpId,
                        N_KPIID = l.KpiId,
                        N_TARGETDATE = l.TargetDate
                    }).ToList()
            }).ToList();

            // Quarterly aggregation
            var byQuarter = new Dictionary<DateTime, KpiQuarterlyData>();
            // Groups by the quarter of each master KPI's record date and adds that master's salary
            // figures to every employee on its attached lines.
            foreach (var mk in masterKpis)
            {
                var recordDate = mk.N_RECORDDATE;
                // Master rows without a record date cannot be placed in a quarter and are skipped.
                if (recordDate == null) continue;

                int year = recordDate.Value.Year;
                // Makes the month zero-based so integer division yields quarter 0 to 3; August
                // gives 7, then 7 / 3 = 2, so the key is 1 July of that year.
                int month = recordDate.Value.Month - 1;
                int quarter = month / 3;
                var quarterKey = new DateTime(year, quarter * 3 + 1, 1);

                if (!byQuarter.ContainsKey(quarterKey))
                    byQuarter[quarterKey] = new KpiQuarterlyData();

                // A master KPI with no matching lines still creates its quarter entry, but that
                // entry has no employees and yields no cards.
                foreach (var line in mk.KpiLines)
                {
                    var emp = line.N_EMPID;
                    if (!byQuarter[quarterKey].EmpData.ContainsKey(emp))
                        byQuarter[quarterKey].EmpData[emp] = new EmpData
                        {
                            TotalBeasSalary = 0,
                            TotalFix = 0,
                            TotalGoal = 0,
                            TotalBehaviour = 0,
                            TotalVariableKpi = 0,
                            TotalBos = 0,
                            TotalVariable = 0,
                            LineCount = 0,
                            HasRecordedKpi = false,
                            HasRecordedBeh = false
                        };

                    // The same entry is updated again whenever an employee appears on several
                    // lines or masters in a quarter, so totals and LineCount accumulate.
                    var ed = byQuarter[quarterKey].EmpData[emp];
                    ed.TotalBeasSalary += mk.N_BASESALARY;
                    ed.TotalFix += mk.N_BASESALARY;
                    // Goal, behaviour, KPI and BOS each take a fixed 15 percent of base salary;
                    // for a base of 1000 and a percentage of 0.2, each gets 150 and TotalVariable
                    // gets 200.
                    ed.TotalGoal += mk.N_BASESALARY * 0.15M;
                    ed.TotalBehaviour += mk.N_BASESALARY * 0.15M;
                    ed.TotalVariableKpi += mk.N_BASESALARY * 0.15M;
                    ed.TotalBos += mk.N_BASESALARY * 0.15M;
                    ed.TotalVariable += mk.N_BASESALARY * mk.N_RECVARIABLEPARTPERCENTAGE;
                    ed.LineCount++;
                    ed.HasRecordedKpi = true;
                    ed.HasRecordedBeh = true;
                }
            }

            // Sort quarters descending
            var sortedQuarterKeys = new List<DateTime>(byQuarter.Keys);
            // Sorts quarter keys newest first, so cards for later quarters come earlier in
            // resultKpi.
            sortedQuarterKeys.Sort((a, b) => b.CompareTo(a));

            var resultKpi = new List<EmployeeCockpitCredentialCardDataDto>();
            // Fixed score of 100: N_BEASSALARY becomes 10000, N_PERFORMANCEFACTOR 100, and the
            // first entry of each score list 1000.
            int performanceFactorMaxScore = 100;

            foreach (var quarterKey in sortedQuarterKeys)
            {
                var data = byQuarter[quarterKey];
                // Within one quarter, cards follow the dictionary's enumeration order of employee
                // ids.
                foreach (var kv in data.EmpData)
                {
                    int empId = kv.Key;
                    var ed = kv.Value;
                    // Quarter maps the key month back to 1 to 4: months 1, 4, 7 and 10 give 1, 2,
                    // 3 and 4, since for example 7 / 3 + 1 = 3.
                    var dto = new EmployeeCockpitCredentialCardDataDto
                    {
                        Year = quarterKey.Year,
                        Quarter = quarterKey.Month / 3 + 1,
                        N_EMPLOYEECODE = empId.ToString(),
                        N_BEASSALARY = performanceFactorMaxScore * 100,
                        N_FIX = ed.TotalFix,
                        N_GOAL = ed.TotalGoal,
                        N_BEHAVIOUR = ed.TotalBehaviour,
                        N_KPI = ed.TotalVariableKpi,
                        N_BOS = ed.TotalBos,
                        N_VARIABLE = ed.TotalVariable,
                        N_PERFORMANCEFACTOR = (decimal)performanceFactorMaxScore,
                        N_SUMOFPERFORMANCEFACTOR = ed.TotalVariable,
                        IS_RECORDED_KPI = ed.HasRecordedKpi,
                        IS_RECORDED_BEH = ed.HasRecordedBeh,
                        PERFORMANCE_SCORES_KPI = new List<int> { performanceFactorMaxScore * 10, 0, 0, 0 },
                        PERFORMANCE_SCORES_BEH = new List<int> { performanceFactorMaxScore * 10, 0, 0, 0 },
                        N_KPIROWCOUNT = ed.LineCount,
                        N_BEHAVIOURROWCOUNT = 1,
                        N_BANKENTRY = true,
                        EMPLOYEE = new EMPLOYEE { COSTCENTER = "NOT_SET" },
                        HASKPI = ed.LineCount > 0,
                        HASBEHAVIOUR = true,
                        ISBANKENTRY = true,
                        BEHSCORE1 = ed.TotalVariableKpi,
                        BEHSCORE2 = ed.TotalVariableKpi,
                        BEHSCORE3 = ed.TotalVariableKpi,
                        BEHSCORE4 = ed.TotalVariableKpi,
                        N_ERROR = new List<dynamic>()
                    };
                    resultKpi.Add(dto);
                }
            }

            // When no quarter had any employee lines, both periods are empty lists instead of a
            // GetRange call on an empty list, which would throw.
            if (resultKpi.Count == 0)
            {
                return new KpiPeriodValues
                {
                    BeforePeriod = new List<EmployeeCockpitCredentialCardDataDto>(),
                    EndPeriod = new List<EmployeeCockpitCredentialCardDataDto>()
                };
            }

            // EndPeriod holds only the first card, which belongs to the newest quarter.
            // BeforePeriod holds only the last card, which belongs to the oldest quarter. Each
            // holds one employee, and both are the same card when only one card exists.
            return new KpiPeriodValues
            {
                BeforePeriod = resultKpi.GetRange(resultKpi.Count - 1, 1),
                EndPeriod = resultKpi.GetRange(0, 1)
            };
        }
    }
}
