using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.ProductCostingAnalysis;
using BeasBusiness.Models.ProductCostingAnalysis;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.PostCalculation;
using BeasBusiness.Others.PostCalculation.Engine;
using BeasBusiness.Others.Scripting;
using BeasBusiness.Others.Shared.Translation;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders.WorkOrderPostCalculations;

/// <summary>
/// Runs one work order's post calculation for <b>one position</b> and saves it.
/// The save must yield exactly one Nr.-ID; that number is returned.
/// </summary>
public class WorkOrderPostCalculationsService : IWorkOrderPostCalculationsRepository
{
  private readonly BeasDbContext beasContext;
  private readonly ISystemSettingsRepository settings;
  private readonly IDesktopDictionaryProvider? dictionary;
  private readonly ILogger<WorkOrderPostCalculationsService>? logger;

  /// <param name="dictionary">
  /// The effective dictionary used to translate user interface strings.
  /// Defaults to null, in which case no translation is applied.
  /// </param>
  /// <param name="logger">
  /// Diagnostics for the script host. Defaults to null.
  /// </param>
  public WorkOrderPostCalculationsService(
    BeasDbContext beasContext,
    ISystemSettingsRepository settings,
    IDesktopDictionaryProvider? dictionary = null,
    ILogger<WorkOrderPostCalculationsService>? logger = null)
  {
    this.beasContext = beasContext;
    this.settings = settings;
    this.dictionary = dictionary;
    this.logger = logger;
  }

  /// <inheritdoc />
  public async Task<WorkOrderPostCalculationRunDto> RecalculateAsync(
    WorkOrderPostCalculationRequestDto request,
    string user,
    CancellationToken ct = default)
  {
    // Zero or negative positions are rejected before any database access.
    if (request.LineNumber <= 0)
    {
      throw new ArgumentException(
        "A recalculation is saved for one position: LineNumber is required.");
    }

    await GalsalorRequestRules.EnsureRunnableAsync(beasContext, request, ct);

    GalsalorParameters parameters = ProductCostingAnalysisMapper.ToParameters(request, saveResult: true, request.Info);

    GalsalorData? data = await new GalsalorStore(beasContext, settings).LoadAsync(
      parameters.DocEntry, parameters.CostRate,
      parameters.PeriodStart, parameters.PeriodEnd, ct);

    // A null load means the order itself was not found, which is reported apart from a missing
    // position.
    if (data is null)
    {
      throw new EntityNotFoundException("WORK_ORDER", parameters.DocEntry);
    }

    // A position number outside the loaded set has nothing to calculate.
    if (data.Positions.All(
          p => p.LineNumber != parameters.LineNumber))
    {
      throw new EntityNotFoundException(
        "WORK_ORDER_POSITION", parameters.DocEntry, parameters.LineNumber);
    }

    // The script host uses the current UI culture of the request thread, so scripts see the
    // caller's language.
    data.ScriptHost = new BeasScriptHost(user, DesktopLanguageMap.FromCulture(global::System.Globalization.CultureInfo.CurrentUICulture), logger);
    // With no dictionary, Translate stays null and strings are used untranslated.
    data.Translate = dictionary is null ? null : await dictionary.ForUserInterfaceAsync(ct);

    GalsalorEngine engine = new(data, parameters, new GalsalorLookups(beasContext, settings, data.ContinuousInventory, data.DirectRate));

    GalsalorResult result;

    // Engine failures other than an unsupported case pass through unchanged; only
    // GalsalorUnsupportedException is turned into a business rule error.
    try
    {
      result = await engine.RunAsync(ct);
    }
    catch (GalsalorUnsupportedException unsupported)
    {
      throw GalsalorRequestRules.ToBusinessRule(unsupported);
    }

    // On a relational provider with no transaction running, the inserts below are
    // wrapped in a new transaction and committing it saves them. Otherwise the
    // writer's own save is the save.
    IDbContextTransaction? transaction = beasContext.Database.IsRelational()
      && beasContext.Database.CurrentTransaction is null
        ? await beasContext.Database.BeginTransactionAsync(ct)
        : null;

    // If anything below throws before the commit, the transaction is disposed without committing,
    // so the inserts are rolled back and no partial calculation remains.
    try
    {
      GalsalorWriter writer = new(beasContext);
      // Single() throws when the writer returns zero or several numbers, so a save that does not
      // produce exactly one Nr.-ID fails before any commit.
      IReadOnlyList<int> saved = await writer.SaveAsync(result, engine, parameters, user, ct);

      // The save writes exactly one Nr. group for the position; it is the run's Nr.-ID.
      int calcNr = saved.Single();

      // A null transaction means a caller's transaction or a non-relational provider owns the
      // save, so committing is left to them.
      if (transaction is not null)
      {
        await transaction.CommitAsync(ct);
      }

      return new WorkOrderPostCalculationRunDto
      {
        DocEntry = parameters.DocEntry,
        LineNumber = parameters.LineNumber,
        CalcNrId = calcNr
      };
    }
    finally
    {
      if (transaction is not null)
      {
        await transaction.DisposeAsync();
      }
    }
  }
}
