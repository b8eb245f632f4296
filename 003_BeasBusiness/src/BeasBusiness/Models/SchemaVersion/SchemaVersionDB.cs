/*
 * Maps BEASWEB_SCHEMA_VERSION to an EF Core entity keyed by the string Version of up to 20
 * characters, so each version occurs at most once. Each row also stores a name, the time it was
 * applied, a checksum of up to 64 characters and the run time in milliseconds. The class is
 * excluded from both auditing and permission resources.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.SchemaVersion;

/// <summary>
/// Versionstabelle der Webapp, eine Zeile pro angewendetem Datenbank-Patch.
/// </summary>
[Table("BEASWEB_SCHEMA_VERSION")]
[PrimaryKey(nameof(Version))]
[NotAuditable("Schema migration journal")]
[NoPermissionResource("Schema migration journal")]
internal class SchemaVersionDB
{
	[Key]
	[Column("VERSION")]
	[StringLength(20)]
	required public string Version { get; set; }

	[Column("NAME")]
	[StringLength(200)]
	public string? Name { get; set; }

	[Column("APPLIED_AT")]
	public DateTime AppliedAt { get; set; }

	[Column("CHECKSUM")]
	[StringLength(64)]
	public string? Checksum { get; set; }

	[Column("EXECUTION_MS")]
	public int ExecutionMs { get; set; }
}
