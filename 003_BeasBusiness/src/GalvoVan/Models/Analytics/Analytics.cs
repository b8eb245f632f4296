/*
 * Defines the EF Core entities for four analytics tables: an API call log, a page-view log, a
 * daily rollup and a sync-state record. It also defines the DTOs for charts, top lists, KPIs and
 * the payload sent to a central collector, plus the settings classes that switch tracking and
 * syncing on. DailyAnalyticsDto mirrors DailyAnalyticsDB field by field, except that the Synced
 * text flag becomes a bool. AnalyticsSyncPayload wraps a list of those DTOs with an installation
 * id and a company database name. All tracking and sync switches default to off. Sync settings
 * count as usable only when the collector URL, token URL and client credentials are all filled in.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.Analytics
{
    #region DB Models

    /// <summary>
    /// Links API calls to specific users.
    /// </summary>
    [Table("BEASWEB_ANALYTICS_APICALLS")]
    [PrimaryKey("Id")]
    [NotAuditable("Telemetry — analytics API call log")]
    [NoPermissionResource("Internal analytics")]
    internal class ApiCallDB
    {
        /// <summary>
        /// The class-level PrimaryKey and this Key attribute both name Id, so they agree on one
        /// single-column key.
        /// </summary>
        [Key]
        [Column("ID")]
        public int Id { get; set; }

        /// <summary>
        /// UserCode is nullable, so a call can be logged without a user.
        /// </summary>
        [Column("USERCODE"), StringLength(50)]
        public string? UserCode { get; set; }

        [Column("METHOD"), StringLength(10)]
        public string? Method { get; set; }

        [Column("PATH"), StringLength(500)]
        public string? Path { get; set; }

        [Column("STATUSCODE")]
        public int StatusCode { get; set; }

        [Column("DURATION")]
        public int Duration { get; set; }

        [Column("ENTITYNAME"), StringLength(100)]
        public string? EntityName { get; set; }

        [Column("OPERATION"), StringLength(20)]
        public string? Operation { get; set; }

        [Column("ENTITYKEY"), StringLength(200)]
        public string? EntityKey { get; set; }

        [Column("SOURCE"), StringLength(20)]
        public string? Source { get; set; }

        /// <summary>
        /// Forty-five characters fit the longest textual IPv6 form, such as an IPv6 address with an
        /// embedded dotted IPv4 tail.
        /// </summary>
        [Column("IPADDRESS"), StringLength(45)]
        public string? IpAddress { get; set; }

        [Column("USERAGENT"), StringLength(500)]
        public string? UserAgent { get; set; }

        [Column("VERSION"), StringLength(50)]
        public string? Version { get; set; }

        [Column("CREATEDATE")]
        public DateTime? CreatedAt { get; set; }
    }

    /// <summary>
    /// Tracks page views and navigation.
    /// </summary>
    [Table("BEASWEB_ANALYTICS_PAGEVIEWS")]
    [PrimaryKey("Id")]
    [NotAuditable("Telemetry — page view log")]
    [NoPermissionResource("Internal analytics")]
    internal class PageViewDB
    {
        /// <summary>
        /// Same key layout as ApiCallDB: the class-level PrimaryKey and Key both name Id.
        /// </summary>
        [Key]
        [Column("ID")]
        public int Id { get; set; }

        [Column("USERCODE"), StringLength(50)]
        public string? UserCode { get; set; }

        [Column("PAGEPATH"), StringLength(500)]
        public string? PagePath { get; set; }

        [Column("PAGETITLE"), StringLength(200)]
        public string? PageTitle { get; set; }

        [Column("DURATION")]
        public int Duration { get; set; }

        [Column("VERSION"), StringLength(50)]
        public string? Version { get; set; }

        [Column("VISITID"), StringLength(50)]
        public string? VisitId { get; set; }

        [Column("ROUTE")]
        [StringLength(200)]
        public string? Route { get; set; }

        [Column("CREATEDATE")]
        public DateTime? CreatedAt { get; set; }
    }

    /// <summary>
    /// Daily aggregated summary for performance.
    /// </summary>
    [Table("BEASWEB_ANALYTICS_DAILY")]
    [PrimaryKey("Id")]
    [NotAuditable("Telemetry — daily analytics rollup")]
    [NoPermissionResource("Internal analytics aggregation")]
    internal class DailyAnalyticsDB
    {
        [Key]
        [Column("ID")]
        public int Id { get; set; }

        /// <summary>
        /// Date is non-nullable here, unlike the nullable CreatedAt on the raw log tables.
        /// </summary>
        [Column("DATE")]
        public DateTime Date { get; set; }

        [Column("UNIQUEUSERS")]
        public int UniqueUsers { get; set; }

        [Column("TOTALLOGINS")]
        public int TotalLogins { get; set; }

        [Column("TOTALPAGEVIEWS")]
        public int TotalPageViews { get; set; }

        [Column("TOTALAPICALLS")]
        public int TotalApiCalls { get; set; }

        [Column("TOTALCREATES")]
        public int TotalCreates { get; set; }

        [Column("TOTALUPDATES")]
        public int TotalUpdates { get; set; }

        [Column("TOTALDELETES")]
        public int TotalDeletes { get; set; }

        /// <summary>
        /// Precision(10, 2) allows ten digits with two after the point, so the largest storable
        /// value is 99999999.99.
        /// </summary>
        [Column("AVGSESSIONMIN")]
        [Precision(10, 2)]
        public decimal AvgSessionDurationMinutes { get; set; }

        /// <summary>
        /// Synced is a one-character text column; DailyAnalyticsDto exposes it as a bool, so any
        /// conversion happens outside these classes.
        /// </summary>
        [Column("SYNCED"), StringLength(1)]
        public string? Synced { get; set; }
    }

    /// <summary>
    /// Tracks the analytics sync state.
    /// </summary>
    [Table("BEASWEB_ANALYTICS_SYNC")]
    [PrimaryKey("Id")]
    [NotAuditable("Telemetry — analytics sync state")]
    [NoPermissionResource("Internal analytics sync state")]
    internal class AnalyticsSyncDB
    {
        [Key]
        [Column("ID")]
        public int Id { get; set; }

        /// <summary>
        /// SyncedAt is nullable and Status is free text up to 20 characters; neither is constrained
        /// here.
        /// </summary>
        [Column("SYNCDATE")]
        public DateTime? SyncedAt { get; set; }

        [Column("STATUS"), StringLength(20)]
        public string? Status { get; set; }

        /// <summary>
        /// RecordsSynced is non-nullable and defaults to 0 when not set.
        /// </summary>
        [Column("RECORDSSYNCED")]
        public int RecordsSynced { get; set; }

        /// <summary>
        /// ErrorMessage is capped at 500 characters by the column length.
        /// </summary>
        [Column("ERRORMESSAGE"), StringLength(500)]
        public string? ErrorMessage { get; set; }
    }

    #endregion

    #region DTOs

    /// <summary>
    /// Response for DailyAnalytics — mirrors DailyAnalyticsDB.
    /// </summary>
    public class DailyAnalyticsDto
    {
        public int Id { get; set; }
        public DateTime Date { get; set; }
        public int UniqueUsers { get; set; }
        public int TotalLogins { get; set; }
        public int TotalPageViews { get; set; }
        public int TotalApiCalls { get; set; }
        public int TotalCreates { get; set; }
        public int TotalUpdates { get; set; }
        public int TotalDeletes { get; set; }
        public decimal AvgSessionDurationMinutes { get; set; }
        /// <summary>
        /// Synced is a bool here, but the table stores a one-character string.
        /// </summary>
        public bool Synced { get; set; }
    }

    public class AnalyticsChartPointDto
    {
        public DateTime Date { get; set; }
        public int Count { get; set; }
    }

    public class TopPageDto
    {
        public string PagePath { get; set; } = string.Empty;
        public int ViewCount { get; set; }
        /// <summary>
        /// AvgDurationSeconds is a double, while PageViewDB.Duration is an int, so an average can
        /// carry a fraction.
        /// </summary>
        public double AvgDurationSeconds { get; set; }
    }

    public class TopUserDto
    {
        public string UserCode { get; set; } = string.Empty;
        public int PageViews { get; set; }
        public int ApiCalls { get; set; }
        /// <summary>
        /// LastActive is nullable, so a user with no dated activity can still be listed.
        /// </summary>
        public DateTime? LastActive { get; set; }
    }

    public class CrudBreakdownDto
    {
        public string Operation { get; set; } = string.Empty;
        public int Count { get; set; }
    }

    public class AnalyticsSyncPayload
    {
        public string InstallationId { get; set; } = string.Empty;
        public string CompanyDB { get; set; } = string.Empty;
        public DateTime SyncTimestamp { get; set; }
        /// <summary>
        /// DailyRecords starts as an empty list rather than null.
        /// </summary>
        public List<DailyAnalyticsDto> DailyRecords { get; set; } = [];
    }

    #endregion

    #region Settings

    public class AnalyticsSettings
    {
        /// <summary>
        /// Every switch defaults to false, so nothing is tracked unless configuration sets these
        /// values.
        /// </summary>
        public bool Enabled { get; set; } = false;
        public bool TrackApiCalls { get; set; } = false;
        public bool TrackPageViews { get; set; } = false;
        /// <summary>
        /// The default exclusions include the analytics API's own path alongside swagger, health
        /// and metrics.
        /// </summary>
        public List<string> ExcludePaths { get; set; } = new()
        {
            "/swagger", "/health", "/metrics", "/api/v1/sys/analytics"
        };
        /// <summary>
        /// No range check is made here; values outside 0 to 23 are accepted by this class.
        /// </summary>
        public int DailyAggregationHour { get; set; } = 3;

        public AnalyticsSyncSettings Sync { get; set; } = new();
    }

    public class AnalyticsSyncSettings
    {
        public bool Enabled { get; set; } = false;
        public string CentralUrl { get; set; } = string.Empty;
        /// <summary>
        /// IntervalHours defaults to 6 and is not validated; zero or negative values pass through.
        /// </summary>
        public int IntervalHours { get; set; } = 6;
        public string InstallationId { get; set; } = string.Empty;
        public string CollectorUrl { get; set; } = string.Empty;
        public string TokenUrl { get; set; } = string.Empty;
        public string ClientId { get; set; } = string.Empty;
        public string ClientSecret { get; set; } = string.Empty;

        /// <summary>
        /// Returns true only when all four values are non-null and not blank. Enabled, CentralUrl
        /// and InstallationId are not checked, so a ClientSecret of spaces alone gives false even
        /// with Enabled set.
        /// </summary>
        public bool IsConfigured() =>
            !string.IsNullOrWhiteSpace(CollectorUrl) &&
            !string.IsNullOrWhiteSpace(TokenUrl) &&
            !string.IsNullOrWhiteSpace(ClientId) &&
            !string.IsNullOrWhiteSpace(ClientSecret);
    }

    #endregion

public class AnalyticsKpiDto
{
    public int TotalPageViews { get; set; }
    public int TotalApiCalls { get; set; }
    public int UniqueUsers { get; set; }
    public int TotalCreates { get; set; }
    public int TotalUpdates { get; set; }
    public int TotalDeletes { get; set; }
    /// <summary>
    /// A double here, while DailyAnalyticsDB and DailyAnalyticsDto hold the same measure as a
    /// decimal.
    /// </summary>
    public double AvgSessionDurationMinutes { get; set; }
    public int TotalLogins { get; set; }
}

public class TopEntityDto
{
    public string EntityName { get; set; } = string.Empty;
    /// <summary>
    /// Nothing here ties TotalOperations to the sum of the four per-operation counts; each is set
    /// on its own.
    /// </summary>
    public int TotalOperations { get; set; }
    public int Creates { get; set; }
    public int Reads { get; set; }
    public int Updates { get; set; }
    public int Deletes { get; set; }
}

/// <summary>
/// As a record, it compares by value over Date and the two list references.
/// </summary>
public sealed record DailyUsageBreakdown(
    DateTime Date,
    IReadOnlyList<PageViewCount> PageViews,
    IReadOnlyList<ApiCallCount> ApiCalls)
{
    /// <summary>
    /// Uses Array.Empty so a day with no data still yields non-null, zero-length lists.
    /// </summary>
    public static DailyUsageBreakdown Empty(DateTime date) =>
        new(date, Array.Empty<PageViewCount>(), Array.Empty<ApiCallCount>());
}

public sealed record PageViewCount(string Route, string PagePath, int Count);

/// <summary>
/// One count per combination of entity name, operation, source and user agent.
/// </summary>
public sealed record ApiCallCount(string EntityName, string Operation, string Source, string UserAgent, int Count);
}
