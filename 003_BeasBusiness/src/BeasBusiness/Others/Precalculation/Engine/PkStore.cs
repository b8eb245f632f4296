/*
 * Loads a precalculation's position rows and header from the database, assembles the environment
 * the calculation engine works with, and writes changed positions back. Every read goes through
 * QueryAsync, which turns result sets into case-insensitive row dictionaries plus column metadata.
 * On a HANA provider the column scales are then replaced by scales read once per connection string
 * from the data dictionary and kept in a static cache. ComposeAsync combines header, setup values,
 * schema, time type groups, freight tables, unit factors and scripts into a PkEnvironment,
 * returned together with the row buffer and columns. SaveAsync updates only columns whose values
 * differ at column scale, ReplaceAsync deletes and reinserts all positions with fresh numbering,
 * and CopyAsync duplicates header and positions entirely in SQL.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeasBusiness.Data;
using BeasBusiness.Models.WeightUnit;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Item.RawMaterial;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;
using BeasBusiness.Others.Scripting;
using BeasBusiness.Models.UnitOfMeasure;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
namespace BeasBusiness.Others.Precalculation.Engine;

/// <summary>Ladt und persistiert die aktuell gerenderte Vorkalkulation.</summary>
internal sealed class PkStore
{
	/// <summary>
	/// Supplies the connection, provider name, entity sets and current transaction used by every
	/// query in this class.
	/// </summary>
	private readonly BeasDbContext db;
	private readonly ISystemSettingsRepository settings;
	private readonly IUnitsOfMeasureRepository unitsOfMeasure;

	public PkStore( BeasDbContext db, ISystemSettingsRepository settings, IUnitsOfMeasureRepository unitsOfMeasure )
	{ this.db = db;
		this.settings = settings;
		this.unitsOfMeasure = unitsOfMeasure; }

	/// <summary>Ladt Positionen und Kopf zu BELNR_ID und stellt daraus die Environment-Daten zusammen.</summary>
	public Task<PkLoaded?> LoadAsync( int precalculationId, CancellationToken ct = default )
		=> LoadAsync( precalculationId, null, ct );

	/// <summary>Lädt einen nicht gespeicherten Arbeitsstand in den regulären Engine-Ablauf.</summary>
	public Task<PkLoaded?> LoadTemporaryAsync( decimal lotSize, string schemaId, string? displayUnit = null, CancellationToken ct = default )
	{ var header = new Dictionary<string, object?>( StringComparer.OrdinalIgnoreCase )
	{ ["MENGE1"] = lotSize, ["PREIS1"] = 0m, ["SCHEMA_ID"] = schemaId, ["DISPLAYUNIT"] = displayUnit };
		// The header query is skipped because this synthesized header takes its place, with PREIS1
		// fixed at 0; positions are still read for BELNR_ID -1, and if none exist the load yields
		// null.
		return LoadAsync( -1, header, ct ); }

	private async Task<PkLoaded?> LoadAsync( int precalculationId, Dictionary<string, object?>? temporaryHeader, CancellationToken ct )
	{ var (lines, columns) = await QueryAsync( $"SELECT * FROM \"BEAS_PK_POS\" WHERE \"BELNR_ID\" = {precalculationId} ORDER BY \"BUCHNR_ID\"", ct );
		var headers = temporaryHeader is null ? (await QueryAsync( $"SELECT * FROM \"BEAS_PK_HAUPT\" WHERE \"BELNR_ID\" = {precalculationId}", ct )).Rows : new List<Dictionary<string, object?>> { temporaryHeader };
		// A missing header or a precalculation without positions both yield null, so callers must
		// handle an absent result.
		if( lines.Count == 0 || headers.Count == 0 ) return null;
		// Scales are applied before composing so that later rounding in Parameter and Changes uses
		// the database scales.
		await ApplyTableScalesAsync( columns, ct );
		// Only the first header row is used.
		return await ComposeAsync( new PkBuffer( lines.Select( x => new PkRow( x ) ) ), columns, headers[0], temporaryHeader is not null, ct ); }

	/// <summary>Kopiert eine Vorkalkulation: neue BELNR_ID + Datum/Benutzer, PRECALCNR des Kopfsatzes wird nicht übernommen. Alle übrigen Spalten werden generisch kopiert.</summary>
	public async Task CopyAsync( int fromId, int toId, string user, CancellationToken ct = default )
	{ var sql = new PkSql( db );
	// One timestamp for both tables, so the copied header and positions carry identical creation
	// and change times.
	var now = DateTime.Now;
	foreach( var table in new[] { "BEAS_PK_HAUPT", "BEAS_PK_POS" } )
	{ var (_, columns) = await QueryAsync( $"SELECT * FROM \"{table}\" WHERE 1 = 0", ct );
		var names = new List<string>();
		var select = new List<string>();
		foreach( var column in columns.Values )
		{ names.Add( $"\"{column.Name}\"" );
			// Placeholders 0, 1 and 2 receive toId, now and user; every other column selects
			// itself. For a column named ERFUSER the select list gets "{2}", for a column named
			// PREIS1 it gets "PREIS1" quoted.
			select.Add( column.Name.ToUpperInvariant() switch
			{ "BELNR_ID" => "{0}",
				"ERFTSTAMP" or "ANDTSTAMP" => "{1}",
				"ERFUSER" or "ANDUSER" => "{2}",
				// Neuer Kopfsatz: alte Nummer nicht kopieren
				"PRECALCNR" when table is "BEAS_PK_HAUPT" => "NULL",
				_ => $"\"{column.Name}\"" } ); }
		// The doubled braces leave a literal {3} in the SQL, which receives fromId; the header
		// table is copied before the positions.
		await sql.ExecuteAsync( $"INSERT INTO \"{table}\" ({string.Join( ", ", names )}) SELECT {string.Join( ", ", select )} FROM \"{table}\" WHERE \"BELNR_ID\" = {{3}}", ct, toId, now, user, fromId ); } }

	/// <summary>Ladt die Metadaten von BEAS_PK_POS (Spaltennamen, Typ, Scale) ohne Zeilen.</summary>
	public async Task<Dictionary<string, PkColumn>> ColumnsAsync( CancellationToken ct = default )
	{ var (_, columns) = await QueryAsync( "SELECT * FROM \"BEAS_PK_POS\" WHERE 1 = 0", ct );
		await ApplyTableScalesAsync( columns, ct );
		return columns; }

	/// <summary>Auf Hana werden die in der Datenbank definierten Skalen der Positionsspalten uebernommen; sie werden je Verbindung einmal gelesen und zwischengespeichert.</summary>
	private async Task ApplyTableScalesAsync( Dictionary<string, PkColumn> columns, CancellationToken ct )
	{ if( !Hana ) return;
		// The connection string is the cache key, so different databases keep separate scale maps;
		// without a connection string the empty key is used.
		var company = db.Database.GetConnectionString() ?? string.Empty;
		// On a cache miss the scales are read from the data dictionary and stored for all later
		// instances.
		if( !DefinedScales.TryGetValue( company, out var scales ) ) DefinedScales[company] = scales = await ReadDefinedScalesAsync( ct );
		foreach( var (name, scale) in scales )
			if( columns.TryGetValue( name, out var column ) ) columns[name] = column with { Scale = scale }; }

	/// <summary>Liest die Skalen der Vorkalkulationspositionen aus dem Hana-Data-Dictionary.</summary>
	private async Task<IReadOnlyDictionary<string, int>> ReadDefinedScalesAsync( CancellationToken ct )
	{ var rows = (await QueryAsync(
			"SELECT \"COLUMN_NAME\", \"SCALE\" FROM \"SYS\".\"TABLE_COLUMNS\" WHERE \"SCHEMA_NAME\" = CURRENT_SCHEMA AND \"TABLE_NAME\" = 'BEAS_PK_POS'", ct ))
		.Rows;
	var scales = new Dictionary<string, int>( StringComparer.Ordinal );
	foreach( var row in rows )
	{ var name = Convert.ToString( row.GetValueOrDefault( "column_name" ), CultureInfo.InvariantCulture )?.ToLowerInvariant() ?? string.Empty;
		var value = row.GetValueOrDefault( "scale" );
		if( value is null or DBNull ) continue;
		var scale = Convert.ToInt32( value, CultureInfo.InvariantCulture );
		// Only scales 1 through 27 are kept; 0, negative or larger values leave the scale reported
		// by the reader in place.
		if( scale is > 0 and < 28 ) scales[name] = scale; }
	return scales; }

	/// <summary>
	/// True when the provider name contains "Hana" in any letter case.
	/// </summary>
	private bool Hana => db.Database.ProviderName?.Contains( "Hana", StringComparison.OrdinalIgnoreCase ) == true;

	/// <summary>
	/// Returns null when no header row exists for the id.
	/// </summary>
	public async Task<Dictionary<string, object?>?> HeaderAsync( int precalculationId, CancellationToken ct = default )
		=> (await QueryAsync( $"SELECT * FROM \"BEAS_PK_HAUPT\" WHERE \"BELNR_ID\" = {precalculationId}", ct )).Rows.FirstOrDefault();

	/// <summary>Stellt aus einer rohen BEAS_PK_POS-Tabelle (alle Zeilen oder ein temporärer Arbeitsstand) die Environment-Daten zusammen.</summary>
	public async Task<PkLoaded> ComposeAsync( PkBuffer buffer, Dictionary<string, PkColumn> columns, Dictionary<string, object?> header, bool temporary, CancellationToken ct = default )
	{
		// Setup values for all SetupKeys are fetched once and shared through the environment.
		IReadOnlyDictionary<string, string?> setup = await settings.GetMapAsync( SetupKeys );
		var schemaId = Text( header, "SCHEMA_ID" );
		// Schema fallback chain: header SCHEMA_ID, then setup kalk_schema, then "Std". A blank
		// header value with no kalk_schema setting therefore yields "Std".
		if( schemaId == "" ) schemaId = setup.TryGetValue( "kalk_schema", out var s ) ? s ?? "" : "";
		if( schemaId == "" ) schemaId = "Std";
		// When the schema has no row, an empty case-insensitive dictionary becomes the schema
		// header further down.
		var schemaRows = await new PkSql( db ).RowsAsync( "SELECT * FROM \"BEAS_PK_SCHEMA\" WHERE \"SCHEMA_ID\" = {0}", ct, schemaId );
		var (times, _) = await QueryAsync( "SELECT \"TIMETYPE_ID\", \"TIMETYPEGROUP_ID\" FROM \"BEAS_TIMETYPE\"", ct );
		var timeTypeGroups = new Dictionary<string, string?>();
		foreach( var row in times )
			timeTypeGroups.TryAdd( Text( row, "TIMETYPE_ID" ).ToLowerInvariant(), row["TIMETYPEGROUP_ID"] as string );

		var freightRates = new List<(string satz, decimal weight, decimal price)>();
		var freightDistances = new List<(decimal distance, decimal weight, decimal price)>();
		// Freight tables are read only when some row has art 2 and ag_anzls 12; otherwise both
		// lists stay empty.
		if( buffer.Rows.Any( r => Pb.Eq( r.Dec( "art" ), 2 ) && Pb.Eq( r.Dec( "ag_anzls" ), 12 ) ) )
		{ var (rates, _) = await QueryAsync( "SELECT * FROM \"BEAS_FRACHT_HAUSSATZ\"", ct );
			freightRates = rates.Select( x => (Text( x, "SATZ" ), Number( x, "GEWICHT" ), Number( x, "PREIS" ))).ToList();
			var (distances, _) = await QueryAsync( "SELECT * FROM \"BEAS_FRACHT_ENTFERNUNG\"", ct );
			freightDistances = distances.Select( x => (Number( x, "ENTFERNUNG" ), Number( x, "GEWICHT" ), Number( x, "PREIS" ))).ToList(); }

		// Without a company default weight unit, no unit query runs, DefaultWeightUnit stays null
		// and DefaultWeightInMg falls back to 1.
		var defaultWeightUnitId = await db.CompanyInfo.AsNoTracking().Select( x => x.DefaultWeightUnit ).FirstOrDefaultAsync( ct );
		var defaultUnit = defaultWeightUnitId.HasValue
			? await db.WeightUnits.AsNoTracking().Where( x => x.UnitCode == defaultWeightUnitId )
				.Select( x => new { x.UnitDisplay, x.WeightInMg } ).FirstOrDefaultAsync( ct )
			: null;
		var (unitFactors, densities) = await UnitFactorsAsync( buffer, setup, ct );
		var scripts = new Dictionary<long, string>();
		// Calculation scripts are loaded only when some row has art 2 and ag_anzls 99.
		if( buffer.Rows.Any( r => Pb.Eq( r.Dec( "art" ), 2 ) && Pb.Eq( r.Dec( "ag_anzls" ), 99 ) ) )
		{ var rows = await db.CalculationScripts.AsNoTracking()
				.Select( x => new { x.ScriptId, x.Scripting } ).ToListAsync( ct );
			scripts = rows.ToDictionary( x => (long)x.ScriptId, x => x.Scripting ); }
		// Setup keys referenced by the scripts are resolved separately; with no names, an empty
		// map is used and no settings query runs.
		var scriptSetup = BeasScriptSetup.Names( scripts.Values );
		IReadOnlyDictionary<string, string?> scriptSetupValues = scriptSetup.Count == 0 ? new Dictionary<string, string?>( StringComparer.OrdinalIgnoreCase ) : await settings.GetMapAsync( scriptSetup );

		// Missing header values become null in the quantity and price arrays. OneLevel is true
		// only for ONELEVEL exactly 1. ActualPrice is truncated to long, with 0 when absent. A
		// temporary load always calculates automatically. DeliveryDate falls back to the current
		// time when FERTIGDATUM is not a DateTime.
		var value = new PkEnvironment {
		Temporary = temporary,
		Setup = setup,
		SchemaHeader = schemaRows.Count > 0 ? schemaRows[0] : new Dictionary<string, object?>( StringComparer.OrdinalIgnoreCase ),
		ScaleQuantities = new decimal?[] { NumberOrNull(header, "MENGE1"), NumberOrNull(header, "MENGE2"), NumberOrNull(header, "MENGE3"), NumberOrNull(header, "MENGE4") },
		SalesPrices = new decimal?[] { NumberOrNull(header, "PREIS1"), NumberOrNull(header, "PREIS2"), NumberOrNull(header, "PREIS3"), NumberOrNull(header, "PREIS4") },
		ShortVariant = header.GetValueOrDefault( "SHORTVARIANT" ) as string,
		SchemaDetail = header.GetValueOrDefault( "SCHEMADETAIL" ) as string,
		OneLevel = NumberOrNull(header, "ONELEVEL") == 1m,
		ActualPrice = (long)(NumberOrNull(header, "ActualPrice") ?? 0),
		SpecialPrice = HeaderSwitch(header, "SPECIALPRICE", setup, "kalk_bsonderpreis", "N"),
		BlanketAgreementPrice = HeaderSwitch(header, "BLANKETAGREEMENTPRICE", setup, "kalk_bblanketagreementprice", "J"),
		CalculateAutomatic = temporary || PrecalculationDomain.IsAutomatic(NumberOrNull( header, "CALCULATEAUTOMATIC" )?.Let( x => (int)x ), NumberOrNull( header, "ActualPrice" )?.Let( x => (int)x ) ),
		WeightManual = header.GetValueOrDefault( "GEWICHT_MANUELL" ) as string,
		WeightNet = NumberOrNull( header, "GEWICHT_NETTO" ),
		WeightGross = NumberOrNull( header, "GEWICHT_BRUTTO" ),
		WeightConversion = NumberOrNull( header, "GEWICHT_UMR" ),
		DeliveryDate = header.GetValueOrDefault( "FERTIGDATUM" ) is DateTime date ? date : DateTime.Now,
		DisplayUnit = header.GetValueOrDefault( "DISPLAYUNIT" ) as string,
		DefaultWeightUnit = defaultUnit?.UnitDisplay,
		DefaultWeightInMg = defaultUnit?.WeightInMg ?? 1,
		TimeTypeGroups = timeTypeGroups,
		FreightHouseRates = freightRates,
		FreightDistances = freightDistances,
		UnitFactors = unitFactors,
		Densities = densities,
		Header = header,
		Scripts = scripts,
		ScriptSql = new BeasScriptDatabase( db ),
		ScriptSetup = scriptSetupValues, };
		return new PkLoaded( buffer, value, columns ); }

	/// <summary>Persistiert die geänderten Werte des Puffers zurück in BEAS_PK_POS. Gibt die Anzahl geänderter Zeilen zurück.</summary>
	public async Task<int> SaveAsync( int precalculationId, PkLoaded loaded, CancellationToken ct = default )
	{ var belnr = loaded.Columns["belnr_id"];
		var buchnr = loaded.Columns["buchnr_id"];
		var written = 0;
		foreach( var row in loaded.Buffer.Rows )
		{ var changes = Changes( row, loaded.Columns ).ToList();
			if( changes.Count == 0 ) continue;
			var parameters = new List<object?>();
			var sets = new List<string>();
			foreach( var (column, value) in changes )
			{ var meta = loaded.Columns[column.ToLowerInvariant()];
				// The triple braces emit a numbered placeholder matching the parameter's index, so
				// the second changed column gets "{1}".
				sets.Add( $"\"{meta.Name}\" = {{{parameters.Count}}}" );
				parameters.Add( Parameter( meta, value ) ); }
			// The row is addressed by its own BUCHNR_ID, with 0 when the value is null.
			var bnr = (long?)row.Dec( "buchnr_id" ) ?? 0L;
			var sql = $"UPDATE \"BEAS_PK_POS\" SET {string.Join( ", ", sets )} WHERE \"{belnr.Name}\" = {precalculationId} AND \"{buchnr.Name}\" = {bnr}";
			await new PkSql( db ).ExecuteAsync( sql, ct, parameters.ToArray() );
			// Counts rows that had at least one change, not rows reported as affected by the
			// database.
			written++; }
		// Fehlende Kopfschalter DisplayLOS/Anz und CalculateAutomatic mit 1 vorbelegen.
		if( !loaded.Environment.Temporary )
			await db.Database.ExecuteSqlAsync( $"UPDATE \"BEAS_PK_HAUPT\" SET \"DISPLAYLOS\" = COALESCE(\"DISPLAYLOS\", 1), \"DISPLAYANZ\" = COALESCE(\"DISPLAYANZ\", 1), \"CALCULATEAUTOMATIC\" = COALESCE(\"CALCULATEAUTOMATIC\", 1) WHERE \"BELNR_ID\" = {precalculationId}", ct );
		return written; }

	/// <summary>Löscht alle Positionen einer Vorkalkulation und legt die übergebenen in frischer Reihenfolge an.</summary>
	public async Task ReplaceAsync( int precalculationId, IReadOnlyList<PkRow> rows, IReadOnlyDictionary<string, PkColumn> columns, CancellationToken ct = default )
	{ var sql = new PkSql( db );
		// All positions are deleted first, then rows are inserted in list order.
		await sql.ExecuteAsync( "DELETE FROM \"BEAS_PK_POS\" WHERE \"BELNR_ID\" = {0}", ct, precalculationId );
		for( var i = 0; i < rows.Count; i++ )
		{ var row = rows[i];
			// The rows are mutated in place, so after the call their BUCHNR_ID runs 1 to n in list
			// order.
			row.SetValue( "belnr_id", precalculationId );
			row.SetValue( "buchnr_id", i + 1 );
			var names = new List<string>();
			var parameters = new List<object?>();
			// Null values and columns without metadata are left out of the insert, so those
			// columns get NULL or their database default.
			foreach( var (column, value) in row.Values )
				if( value is not null && columns.TryGetValue( column.ToLowerInvariant(), out var meta ) ) { names.Add( $"\"{meta.Name}\"" ); parameters.Add( Parameter( meta, ToColumnType( meta, value ) ) ); }
			// Produces {0} through {n-1}, one for each collected parameter.
			var placeholders = string.Join( ", ", parameters.Select( ( _, index ) => $"{{{index}}}" ) );
			await sql.ExecuteAsync( $"INSERT INTO \"BEAS_PK_POS\" ({string.Join( ", ", names )}) VALUES ({placeholders})", ct, parameters.ToArray() ); } }

	private static object? ToColumnType( PkColumn column, object value )
	{ var type = column.Type is null ? null : Nullable.GetUnderlyingType( column.Type ) ?? column.Type;
		// Values already of the column type, or not convertible, are passed through unchanged.
		if( type == null || type == value.GetType() || value is not IConvertible ) return value;
		// Columns reported as decimal, or with a type named HanaDecimal, receive a decimal value.
		if( type == typeof( decimal ) || type.Name == "HanaDecimal" ) return Convert.ToDecimal( value, CultureInfo.InvariantCulture );
		if( type == typeof( string ) ) return Convert.ToString( value, CultureInfo.InvariantCulture );
		// Other primitive and DateTime columns go through ChangeType; a decimal 3.0 bound for an
		// Int32 column becomes 3.
		if( type.IsPrimitive || type == typeof( DateTime ) ) return Convert.ChangeType( value, type, CultureInfo.InvariantCulture );
		return value; }

	private DbParameter Parameter( PkColumn column, object? value )
	{ using var command = db.Database.GetDbConnection().CreateCommand();
		var parameter = command.CreateParameter();
		// Decimals are sent with precision 38 and the column scale, rounded away from zero: 2.345
		// at scale 2 becomes 2.35.
		if( value is decimal n ) { parameter.DbType = DbType.Decimal; parameter.Precision = 38; parameter.Scale = (byte)column.Scale; parameter.Value = Math.Round( n, column.Scale, MidpointRounding.AwayFromZero ); }
		else parameter.Value = value ?? DBNull.Value;
		return parameter; }

	/// <summary>Geänderte Spalten; Dezimalwerte gelten auf die Skala der Spalte gerundet als gleich.</summary>
	public static IEnumerable<KeyValuePair<string, object?>> Changes( PkRow row, IReadOnlyDictionary<string, PkColumn> columns )
		=> row.Changes( ( column, before, value ) => columns.TryGetValue( column.ToLowerInvariant(), out var meta )
			? ( before is not null && value is not null
				? Math.Round( before.Value, meta.Scale, MidpointRounding.AwayFromZero ) == Math.Round( value.Value, meta.Scale, MidpointRounding.AwayFromZero )
				: before is null && value is null )
			: true )
			.Where( x => columns.ContainsKey( x.Key.ToLowerInvariant() ) );

	/// <summary>
	/// For the first row, and for rows with art 50 and no st_umr, a conversion factor for one unit
	/// from stock unit to consumption unit is computed. Results are keyed by the 1-based row index,
	/// alongside any density that had to be looked up.
	/// </summary>
	private async Task<(Dictionary<long, decimal> factors, Dictionary<long, decimal> densities)> UnitFactorsAsync( PkBuffer buffer, IReadOnlyDictionary<string, string?> setup, CancellationToken ct )
	{ const int itemUnit = 50, scaleUnit = 1;
	var factors = new Dictionary<long, decimal>();
	var densities = new Dictionary<long, decimal>();
	// The setting counts as enabled when its value starts with J; a missing value defaults to "N".
	var specificGravity = ( setup.GetValueOrDefault( "artikel_spezgew" ) ?? "N" ).ToUpperInvariant().StartsWith( 'J' );
	for( var i = 1L; i <= buffer.RowCount; i++ )
	{ var r = buffer[i];
		// && binds tighter than ||, so row 1 is always examined and other rows only when both
		// conditions hold.
		if( i == 1 || Pb.Eq( r.Dec( "art" ), itemUnit ) && r.Dec( "st_umr" ) is null )
		{ var lager = r.Str( "st_me_lager" )?.Trim().ToLowerInvariant(); var verbrauch = r.Str( "st_me_verbrauch" )?.Trim().ToLowerInvariant();
			// Missing units, or units that are equal after trimming and lower-casing, produce no
			// factor.
			if( !string.IsNullOrEmpty( lager ) && !string.IsNullOrEmpty( verbrauch ) && lager != verbrauch )
			{ var density = r.Dec( "st_dichte" );
				if( density is null )
				{ if( specificGravity )
					{ var item = r.Str( "st_itemcode" )?.Trim();
						// Uses the item's specific gravity, with 1 when the item is not found or
						// has none.
						density = await db.Items.AsNoTracking().Where( x => x.ItemCode == item ).Select( x => x.SpecificGravity ).FirstOrDefaultAsync( ct ) ?? 1m; }
					else if( !string.IsNullOrWhiteSpace( r.Str( "st_wkz_id" ) ) )
					{ var wst = r.Str( "st_wkz_id" );
						density = await db.RawMaterials.AsNoTracking().Where( x => x.Code == wst ).Select( x => x.Density ).FirstOrDefaultAsync( ct );
						// A missing or non-positive raw material density is replaced by 1.
						density = density is > 0 ? density : scaleUnit; }
					// Only densities found by lookup are recorded; a value already in st_dichte is
					// used for the conversion but not stored here.
					if( density is not null ) densities[i] = density.Value; }
				var result = await unitsOfMeasure.QtyConversionAsync( new QtyConversionRequest
				{ FromUom = lager, ToUom = verbrauch, Length = r.Dec( "st_abm1" ) ?? 0, Width = r.Dec( "st_abm2" ) ?? 0, Height = r.Dec( "st_abm3" ) ?? 0, Density = density,
					UgpEntry = r.Dec("ugpentry") is { } ugp ? (int)ugp : null, Quantity = 1m } );
				// The converted quantity for an input of 1 serves as the factor.
				factors[i] = result.Quantity; } } }
	return (factors, densities); }

	private async Task<(List<Dictionary<string, object?>> Rows, Dictionary<string, PkColumn> Columns)> QueryAsync( string sql, CancellationToken ct )
	{ var connection = db.Database.GetDbConnection();
		var opened = connection.State != ConnectionState.Open;
		if( opened ) await connection.OpenAsync( ct );
		try
		{ await using var command = connection.CreateCommand();
			command.CommandText = sql;
			// Enlisting in the current EF transaction lets these reads see that transaction's
			// uncommitted writes.
			command.Transaction = db.Database.CurrentTransaction?.GetDbTransaction();
			await using var reader = await command.ExecuteReaderAsync( ct );
			var columns = new Dictionary<string, PkColumn>( StringComparer.OrdinalIgnoreCase );
			foreach( var column in await reader.GetColumnSchemaAsync( ct ) )
				columns[column.ColumnName.ToLowerInvariant()] = new PkColumn( column.ColumnName, column.NumericScale is >= 0 and < 28 ? column.NumericScale!.Value : 0, column.DataType );
			var rows = new List<Dictionary<string, object?>>();
			while( await reader.ReadAsync( ct ) )
			{ var row = new Dictionary<string, object?>( StringComparer.OrdinalIgnoreCase );
				// Keys are lower-cased, and the dictionary ignores case anyway, so header lookups
				// such as "MENGE1" still match.
				for( var i = 0; i < reader.FieldCount; i++ ) row[reader.GetName( i ).ToLowerInvariant()] = PkSql.Value( reader, i );
				rows.Add( row ); }
			return (rows, columns); }
		finally { if( opened ) await connection.CloseAsync(); } }

	/// <summary>
	/// Strings are trimmed, other values converted with ToString, and a missing or null value gives
	/// "".
	/// </summary>
	private static string Text( Dictionary<string, object?> row, string column ) => ( row.GetValueOrDefault( column ) as string ?? row.GetValueOrDefault( column )?.ToString() ?? "" ).Trim();
	/// <summary>
	/// Both null and DBNull give null.
	/// </summary>
	private static decimal? NumberOrNull( Dictionary<string, object?> row, string column ) => row.GetValueOrDefault( column ) is null or DBNull ? null : Convert.ToDecimal( row.GetValueOrDefault( column ) );
	private static decimal Number( Dictionary<string, object?> row, string column ) => NumberOrNull( row, column ) ?? 0m;

	/// <summary>Kopfschalter: ein gesetzter Kopfwert (ausser -1) gilt, sonst der Setup-Schluessel bzw. dessen Default; nur exakt "J" ergibt 1.</summary>
	internal static long HeaderSwitch( Dictionary<string, object?> header, string column, IReadOnlyDictionary<string, string?> setup, string setupKey, string setupDefault )
	{ var value = NumberOrNull( header, column );
		// A stored header value other than -1 wins, so SPECIALPRICE 0 yields 0 even when the setup
		// says "J"; null or -1 falls back to the setup.
		if( value is not null and not -1m ) return (long)value.Value;
		// The comparison is case-sensitive, so "j" yields 0.
		return ( setup.GetValueOrDefault( setupKey ) ?? setupDefault ) == "J" ? 1L : 0L; }

	/// <summary>
	/// The setup keys read in ComposeAsync and exposed as Setup; kalk_schema, artikel_spezgew and
	/// the two header-switch keys are also evaluated in this class.
	/// </summary>
	private static readonly string[] SetupKeys = { "RoutingMatScrapBehavior", "MatScrapCalculation", "st_stl_je", "st_apl_je", "st_apl_zeit", "timetyp_sp", "kalk_bblanketagreementprice", "kalk_negqty", "kalk_fag_gk", "kalk_fag_vk", "arbplatz_kstje", "st_stl_schritt", "st_apl_schritt", "auftr_lotsize", "artikel_spezgew", "kalk_schema", "ext_preisfindung", "kalk_bsonderpreis", "fagspecialprice" };

	/// <summary>
	/// Static and shared by all instances; the concurrent dictionary allows lookups and stores from
	/// parallel loads.
	/// </summary>
	private static readonly ConcurrentDictionary<string, IReadOnlyDictionary<string, int>> DefinedScales = new();
}

/// <summary>
/// Let passes a value into a function inline; ComposeAsync uses it to cast nullable decimals to
/// int.
/// </summary>
file static class PkStoreHelpers
{ public static T2 Let<T, T2>( this T value, Func<T, T2> next ) => next( value ); }
