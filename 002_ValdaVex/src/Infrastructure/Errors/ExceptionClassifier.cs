using ValdaVex.Infrastructure.Data;
using BeasBusiness.Models.CustomField;
using BeasBusiness.Others.Audit;
using BeasBusiness.Others.Configurator;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.LegacyApi;
using BeasBusiness.Others.Webhooks;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.Data.Common;
using System.Diagnostics;
using System.Net.Http;
using System.Text.Json;
using ValidationException = System.ComponentModel.DataAnnotations.ValidationException;

namespace ValdaVex.Infrastructure.Errors;

/// <summary>
/// Turns any exception a request produced into an <see cref="ApiError"/> with its
/// status, stable code and localised message text.
/// </summary>
/// <remarks>
/// <para>
/// The single translation point for errors — but not the single decision point.
/// Some outcomes only the controller knows (a conflict discovered while the
/// operation runs) raise their own exceptions from
/// <see cref="BeasBusiness.Others.Exceptions"/>; the public methods below give those
/// callers the SAME text and code the middleware produces for the equivalent
/// failure, so both paths read alike and stay localised in one place.
/// </para>
/// </remarks>
internal sealed class ExceptionClassifier
{
    /// <summary>
    /// How many field details one reply carries before the list is cut off;
    /// the full count travels along as a parameter.
    /// </summary>
    private const int MaxDetails = 50;

    private readonly ApiErrorMessages _messages;

    public ExceptionClassifier(ApiErrorMessages messages)
    {
        _messages = messages;
    }

    /// <summary>
    /// The error an exception becomes. An <see cref="ApiErrorException"/> already
    /// carries its error and is returned as it is, ahead of every other check.
    /// </summary>
    public ApiError Classify(Exception exception)
    {
        // Arm order decides the outcome: a subtype must come before its base type, and the
        // missing-database check runs before the DbUpdateException arms so a wrapped 4060/911/362
        // becomes TenantNotFound rather than a data conflict.
        return exception switch
        {
            // Already classified where it was raised
            ApiErrorException thrown => thrown.Error,

            _ when DatabaseErrors.IsMissingDatabase(exception) => new ApiError(
                StatusCodes.Status401Unauthorized,
                ErrorCodes.TenantNotFound,
                _messages.Text("SYSTEM.MESSAGES.ERRORS.TENANT_NOT_FOUND")),

            EntityNotFoundException entityNotFound
                => EntityNotFound(entityNotFound.Record),

            // A Beas KeyNotFoundException reaching here is one the service chose
            // to raise; a BCL one — missing dictionary key — is not a record that
            // isn't there
            KeyNotFoundException notFound when IsThrownByBeas(notFound)
                => new ApiError(StatusCodes.Status404NotFound, ErrorCodes.NotFound, notFound.Message),

            // A change the audit trail records needs a reason the caller didn't give
            AuditReasonRequiredException archiveNeedsReason => new ApiError(
                StatusCodes.Status400BadRequest,
                ErrorCodes.AuditReasonRequired,
                archiveNeedsReason.Message)
            {
                Params = new Dictionary<string, object?>
                {
                    ["entity"] = archiveNeedsReason.EntityName
                }
            },

            // Service layer refusal: stock is too low for the requested quantity
            InsufficientStockException insufficientStock => new ApiError(
                StatusCodes.Status409Conflict,
                ErrorCodes.InsufficientStock,
                insufficientStock.Message),

            // A formula that doesn't compile is a mistake in a statement someone
            // wrote, reported with its position instead of as one opaque message
            FormulaValidationException formulaInvalid
                => InvalidFormula(formulaInvalid.Message, formulaInvalid.Position),
            FormulaSyntaxException formulaMalformed
                => InvalidFormula(formulaMalformed.Message, formulaMalformed.Position),

            // The service refused the request with a translatable message of its
            // own; 400 with the message's parameters carried along
            LocalizedValidationException business => new ApiError(
                StatusCodes.Status400BadRequest,
                ErrorCodes.InvalidRequest,
                _messages.Text(business.MessageKey, business.Parameters))
            {
                Params = business.Parameters
            },

            // The model that bound the request failed a rule decidable from its
            // annotations, before the service or the database was reached.
            // 400 says the data was malformed; which field failed comes with the
            // message rather than hiding behind a generic "could not be changed"
            ValidationException validation => FromValidation(validation),

            // The service also catches violations of rules a model can't state
            // and says which field failed and why, one detail per field
            FieldValidationException failedFields => ValidationFailed(
                failedFields.Errors.Select(FromFieldError).ToList()),

            AlreadyExistsException alreadyExists => EntityError(
                StatusCodes.Status409Conflict,
                ErrorCodes.AlreadyExists,
                "SYSTEM.MESSAGES.ERRORS.ENTITY_ALREADY_EXISTS",
                alreadyExists.Record,
                []),

            // A rule refused: the data is valid, the action isn't allowed. The
            // rule chooses its status and code, and the message text travels with it
            BusinessRuleException rule => new ApiError(rule.Status, rule.Code, BusinessRuleText(rule))
            {
                Params = rule.Params
            },

            EntityInUseException inUse => WithAdvice(EntityError(
                    StatusCodes.Status409Conflict,
                    ErrorCodes.InUse,
                    "SYSTEM.MESSAGES.ERRORS.ENTITY_IN_USE",
                    inUse.Record,
                    inUse.UsedBy),
                    inUse.AdviceKey),

            ArgumentException invalidRequest when IsThrownByBeas(invalidRequest)
                => new ApiError(StatusCodes.Status400BadRequest, ErrorCodes.InvalidRequest, invalidRequest.Message),

            // The service's own state guards, which never reach the database
            InvalidOperationException conflicted when IsThrownByBeas(conflicted)
                => new ApiError(StatusCodes.Status409Conflict, ErrorCodes.Conflict, conflicted.Message),

            // Two people read the same version and both saved — a conflict to
            // report to the client, distinct from a generic data conflict.
            // Checked before the broader update exception
            DbUpdateConcurrencyException => ConcurrencyConflict(),

            // A constraint the rules couldn't state in advance
            DbUpdateException saveFailed => FromSaveFailure(saveFailed),

            // A configurator rule the evaluator could not apply. A conflict
            // rather than a server fault
            CaftEvaluationException staleBinding => new ApiError(
                StatusCodes.Status409Conflict,
                ErrorCodes.ConfiguratorRuleError,
                staleBinding.Message),

            // A RENRIZA statement that ran but reported failure
            RenrizaOperationException renriza => FromRenrizaOperation(renriza),

            // An outbound address aimed at the server's own network — 400
            WebhookSsrfException blockedTarget
                => new ApiError(StatusCodes.Status400BadRequest, ErrorCodes.InvalidRequest, blockedTarget.Message),

            // The SSRF guard ran inside HttpClient's connect step, which wraps it;
            // unwrapped here so the same refusal reads the same
            HttpRequestException { InnerException: WebhookSsrfException guardSurfacedByHttp }
                => Classify(guardSurfacedByHttp),

            HttpRequestException upstreamCall => FromUpstream(upstreamCall),

            // The legacy API refused or couldn't be reached: plain
            // infrastructure (502), not a blanket 500
            LegacyApiException upstream => new ApiError(
                StatusCodes.Status502BadGateway,
                ErrorCodes.UpstreamUnavailable,
                _messages.Text("SYSTEM.MESSAGES.ERRORS.UPSTREAM_UNAVAILABLE"))
            {
                Params = new Dictionary<string, object?> { ["system"] = "LegacyApi" }
            },

            // The service's own refusal is a 401; the runtime's is a server fault
            UnauthorizedAccessException denied => IsThrownByBeas(denied)
                ? new ApiError(StatusCodes.Status401Unauthorized, ErrorCodes.Unauthenticated, denied.Message)
                : InternalError("SYSTEM.MESSAGES.ERRORS.ACCESS_DENIED_RESOURCE"),

            // A NotSupportedException reaching here without the service's own
            // text behind it is the runtime's, not the caller's
            NotSupportedException blocked when IsThrownByBeas(blocked)
                => new ApiError(StatusCodes.Status422UnprocessableEntity, ErrorCodes.NotSupported, blocked.Message),

            // A body the endpoint can't read is the client's — its own status,
            // not the blanket 500
            BadHttpRequestException badRequest => new ApiError(
                badRequest.StatusCode,
                ErrorCodes.InvalidRequest,
                _messages.Text("SYSTEM.MESSAGES.ERRORS.INVALID_REQUEST")),

            // A body the endpoint reads itself that isn't the JSON it expects is the
            // client's too: 400, not the blanket 500
            JsonException => new ApiError(
                StatusCodes.Status400BadRequest,
                ErrorCodes.InvalidRequest,
                _messages.Text("SYSTEM.VALIDATION.INVALID_BODY")),

            // Gateway timeout, not 500
            TimeoutException or OperationCanceledException => new ApiError(
                StatusCodes.Status504GatewayTimeout,
                ErrorCodes.UpstreamTimeout,
                _messages.Text("SYSTEM.MESSAGES.ERRORS.UPSTREAM_TIMEOUT")),

            _ => InternalError("SYSTEM.MESSAGES.ERRORS.INTERNAL_ERROR")
        };
    }

    /// <summary>
    /// The error for a write another caller changed while this one was editing.
    /// </summary>
    /// <remarks>
    /// Raised where the caller holds the client's version — the body of an update —
    /// and compares it with the row being saved. 409, and reloading before retrying
    /// is the expected recovery, so the message names that.
    /// </remarks>
    public ApiError ConcurrencyConflict()
    {
        return new ApiError(
            StatusCodes.Status409Conflict,
            ErrorCodes.ConcurrencyConflict,
            _messages.Text("SYSTEM.MESSAGES.ERRORS.CONCURRENCY_CONFLICT"));
    }

    /// <summary>
    /// The 400 for problems found while building a write: the caller hands over one
    /// detail per failure seen, so the client names every field to fix in one reply
    /// rather than one per attempt.
    /// </summary>
    public ApiError ValidationFailed(IReadOnlyList<ApiErrorDetail> details)
    {
        // A large import that all fails alike can collect hundreds of details;
        // only the first ones are kept and the full count goes along
        if (details.Count > MaxDetails)
        {
            // The recursive call receives exactly MaxDetails items, so it cannot truncate again;
            // with 120 details the reply carries 50, and totalDetails is 120, replacing any Params
            // the inner call set.
            return ValidationFailed(details.Take(MaxDetails).ToList()) with
            {
                Params = new Dictionary<string, object?> { ["totalDetails"] = details.Count }
            };
        }

        // OfType<string> drops detail targets that are null, so a reply made only of whole-body
        // details leaves fields empty and takes the joined-message branch below.
        var fields = string.Join(", ", details
            .Select(detail => detail.Target)
            .OfType<string>()
            .Distinct());

        // Details with no target — a whole-body problem — already carry their text
        var message = fields.Length == 0
            ? string.Join(" ", details.Select(detail => detail.Message))
            : _messages.Text("SYSTEM.MESSAGES.ERRORS.VALIDATION_FAILED",
                new Dictionary<string, object?> { ["fields"] = fields });

        return new ApiError(StatusCodes.Status400BadRequest, ErrorCodes.ValidationFailed, message)
        {
            Details = details
        };
    }

    /// <summary>
    /// The 404 for a <see cref="EntityNotFoundException"/> — a path naming a record
    /// that isn't there, or a lookup somewhere that never found its row.
    /// </summary>
    public ApiError EntityNotFound(EntityReference record)
    {
        return EntityError(
            StatusCodes.Status404NotFound,
            ErrorCodes.NotFound,
            "SYSTEM.MESSAGES.ERRORS.ENTITY_NOT_FOUND",
            record, []);
    }

    public ApiErrorDetail Required(string? field) => new(
        ErrorCodes.Required, field,
        _messages.Text("SYSTEM.VALIDATION.REQUIRED", new Dictionary<string, object?> { ["field"] = field }));

    public ApiErrorDetail MaxLengthExceeded(string? field, int max, int actual) => new(
        ErrorCodes.MaxLengthExceeded, field,
        _messages.Text("SYSTEM.VALIDATION.MAX_LENGTH_EXCEEDED",
            new Dictionary<string, object?> { ["field"] = field, ["max"] = max }))
    {
        Params = new Dictionary<string, object?> { ["max"] = max, ["actual"] = actual }
    };

    public ApiErrorDetail InvalidValue(string? field) => new(
        ErrorCodes.InvalidValue, field,
        field is null
            ? _messages.Text("SYSTEM.VALIDATION.INVALID_BODY")
            : _messages.Text("SYSTEM.VALIDATION.INVALID_VALUE", new Dictionary<string, object?> { ["field"] = field }));

    public ApiErrorDetail WholeNumberRequired(string? field) => new(
        ErrorCodes.WholeNumberRequired, field,
        _messages.Text("SYSTEM.VALIDATION.WHOLE_NUMBER", new Dictionary<string, object?> { ["field"] = field }));

    public ApiErrorDetail MinLengthNotMet(string? field, int min, int actual) => new(
        ErrorCodes.MinLengthNotMet, field,
        _messages.Text("SYSTEM.VALIDATION.MIN_LENGTH_NOT_MET",
            new Dictionary<string, object?> { ["field"] = field, ["min"] = min }))
    {
        Params = new Dictionary<string, object?> { ["min"] = min, ["actual"] = actual }
    };

    public ApiErrorDetail OutOfRange(string? field, decimal? min, decimal? max)
    {
        // Only bounds that are actually set go into the client-facing parameters; min 1 with no
        // max yields the AT_LEAST text and Params { min = 1 }.
        var parameters = new Dictionary<string, object?>();

        if (min is { } minimum) parameters["min"] = minimum;
        if (max is { } maximum) parameters["max"] = maximum;

        var key = min is not null && max is not null ? "SYSTEM.VALIDATION.OUT_OF_RANGE"
            : min is not null ? "SYSTEM.VALIDATION.AT_LEAST"
            : max is not null ? "SYSTEM.VALIDATION.AT_MOST"
            : "SYSTEM.VALIDATION.INVALID_VALUE";

        // The message gets a copy that also holds the field, so the field never leaks into Params;
        // with no bounds at all Params stays null rather than an empty dictionary.
        return new ApiErrorDetail(ErrorCodes.OutOfRange, field,
            _messages.Text(key, new Dictionary<string, object?>(parameters) { ["field"] = field }))
        {
            Params = parameters.Count > 0 ? parameters : null
        };
    }

    /// <summary>
    /// Any rule not listed here, including ones added later, falls through to OutOfRange; when it
    /// has no Min or Max it reads as a plain invalid value.
    /// </summary>
    private ApiErrorDetail FromFieldError(FieldError error) => error.Rule switch
    {
        FieldRule.Required => Required(error.Field),

        // The bound is only ever stated alongside MaxLength
        FieldRule.MaxLength => MaxLengthExceeded(error.Field, (int)error.Max!, error.ActualLength!.Value),

        FieldRule.ReferenceNotFound => ReferenceNotFound(error.Field, error.Reference),

        FieldRule.AlreadyUsed => AlreadyUsed(error.Field, error.Value, error.UsedBy),

        _ => OutOfRange(error.Field, error.Min, error.Max)
    };

    /// <summary>
    /// The error with the translated advice, when one is named, appended to its message.
    /// </summary>
    private ApiError WithAdvice(ApiError error, string? adviceKey) => adviceKey is null
        ? error
        : error with { Message = error.Message + " " + _messages.Text(adviceKey) };

    private ApiErrorDetail AlreadyUsed(string? field, object? value, string? usedBy)
    {
        var parameters = new Dictionary<string, object?>
        {
            ["field"] = field,
            ["value"] = value ?? ""
        };

        if (usedBy is null)
            return new ApiErrorDetail(ErrorCodes.AlreadyUsed, field,
                _messages.Text("SYSTEM.VALIDATION.ALREADY_USED", parameters));

        parameters["usedBy"] = usedBy;

        return new ApiErrorDetail(ErrorCodes.AlreadyUsed, field,
            _messages.Text("SYSTEM.VALIDATION.ALREADY_USED_BY", parameters))
        {
            Params = new Dictionary<string, object?> { ["usedBy"] = usedBy }
        };
    }

    private ApiErrorDetail ReferenceNotFound(string? field, EntityReference reference)
    {
        // Reuses the not-found text and parameters, so a dangling reference inside a body reads
        // the same as a 404 on its path.
        var notFound = EntityNotFound(reference);

        return new ApiErrorDetail(ErrorCodes.ReferenceNotFound, field, notFound.Message)
        {
            Params = notFound.Params
        };
    }

    /// <summary>
    /// The "entity already exists" / "entity is in use" shape — a status, a code,
    /// and a message built from its translated entity names and record.
    /// </summary>
    private ApiError EntityError(
        int status,
        string code,
        string messageKey,
        EntityReference record,
        IReadOnlyList<string> usedBy)
    {
        var parameters = new Dictionary<string, object?>
        {
            ["entity"] = record.Entity,
            ["key"] = record.KeyText
        };

        var messageParameters = new Dictionary<string, object?>
        {
            ["entityName"] = _messages.Text($"ENTITY.{record.Entity}.SINGULAR_TITLE"),
            ["key"] = record.KeyText
        };

        // usedBy is added only when it is non-empty; Params keeps the raw entity names while the
        // message gets their translated plural titles, joined with commas.
        if (usedBy.Count > 0)
        {
            parameters["usedBy"] = usedBy;
            messageParameters["usedBy"] = string.Join(", ",
                usedBy.Select(entity => _messages.Text($"ENTITY.{entity}.PLURAL_TEXT")));
        }

        return new ApiError(status, code, _messages.Text(messageKey, messageParameters))
        {
            Params = parameters
        };
    }

    private ApiError InternalError(string messageKey) =>
        new(StatusCodes.Status500InternalServerError, ErrorCodes.InternalError, _messages.Text(messageKey));

    /// <summary>
    /// The envelope for a formula the writer refused — one detail carrying the
    /// compiler's position, so where the statement is wrong reaches the client.
    /// </summary>
    private ApiError InvalidFormula(string message, int position) =>
        ValidationFailed(
            [
                new ApiErrorDetail(ErrorCodes.InvalidFormula, null, message)
                {
                    Params = new Dictionary<string, object?> { ["position"] = position }
                }
            ]);

    /// <summary>
    /// One detail per member the DataAnnotations rule names — an exception that
    /// names no member is the same whole-request problem a malformed body is.
    /// </summary>
    private ApiError FromValidation(ValidationException exception)
    {
        // A ValidationResult with no member names, or no ValidationResult at all, is treated as a
        // whole-request problem.
        var members = exception.ValidationResult?.MemberNames.ToList() ?? new List<string>();

        if (members.Count == 0)
            return new ApiError(
                StatusCodes.Status400BadRequest,
                ErrorCodes.InvalidRequest,
                exception.Message);

        return ValidationFailed(members.Select(member =>
            new ApiErrorDetail(ErrorCodes.InvalidValue, member, exception.Message)).ToList());
    }

    /// <summary>
    /// The save constraint the writer can't describe in advance, made to read the
    /// same as the validation that would have stopped it.
    /// </summary>
    /// <remarks>
    /// A NULL written into a column that won't hold one becomes the same Required
    /// detail validation would have given, when the column maps to a property.
    /// Any other refused save is a 409 data conflict.
    /// </remarks>
    private ApiError FromSaveFailure(DbUpdateException exception)
    {
        // The deepest DbException in the chain is the one kept, because it carries the engine's
        // own message that names the column.
        var constraint = InnermostDbException(exception);

        // The error number check is tried first; the phrase match is for a provider whose number
        // isn't in the known set.
        if (constraint is not null &&
            (DatabaseErrors.IsNullViolation(constraint) || IsMandatoryColumnViolation(constraint.Message)))
        {
            // When the message names no mapped column, the null violation falls back to the
            // generic 409.
            var column = PropertyForRefusedColumn(constraint.Message, exception.Entries);

            // Named by the property the client sends, not by the column
            if (column is not null)
                return ValidationFailed([Required(column)]);
        }

        return new ApiError(
            StatusCodes.Status409Conflict,
            ErrorCodes.Conflict,
            _messages.Text("SYSTEM.MESSAGES.ERRORS.DATA_CONFLICT"));
    }

    /// <summary>
    /// A rule's translated message followed by its outcome text, when one is named;
    /// the exception's own message when the key has no translation.
    /// </summary>
    private string BusinessRuleText(BusinessRuleException exception)
    {
        var message = _messages.Text(exception.MessageKey, exception.MessageParams);

        // Text hands the key back when it has no translation; in that case the exception's own
        // message is used instead, and no outcome text is added.
        if (message == exception.MessageKey)
            return exception.Message;

        if (exception.OutcomeKey is null)
            return message;

        var outcome = _messages.Text(exception.OutcomeKey);

        // A sentence closed by an ideographic full stop needs no space after it
        return message.EndsWith('。') ? message + outcome : message + " " + outcome;
    }

    /// <summary>
    /// The rule's translated message alone, without its outcome text; the
    /// exception's own message when the key has no translation.
    /// </summary>
    public string BusinessRuleReason(BusinessRuleException exception)
    {
        var message = _messages.Text(exception.MessageKey, exception.MessageParams);

        return message == exception.MessageKey ? exception.Message : message;
    }

    /// <summary>
    /// A failed RENRIZA operation — its status and message, with a code matching the
    /// status. A 401 or a non-error status becomes a 502.
    /// </summary>
    private static ApiError FromRenrizaOperation(RenrizaOperationException exception)
    {
        // A 401 from RENRIZA concerns this service's own credentials toward RENRIZA, not the caller's
        // sign-in, so it is passed on as 502; a status below 400 should not describe a failure, so
        // it too becomes 502.
        var status = exception.StatusCode is StatusCodes.Status401Unauthorized or < 400
            ? StatusCodes.Status502BadGateway
            : exception.StatusCode;

        return new ApiError(status, status switch
        {
            StatusCodes.Status400BadRequest => ErrorCodes.InvalidRequest,
            StatusCodes.Status403Forbidden => ErrorCodes.Forbidden,
            StatusCodes.Status404NotFound => ErrorCodes.NotFound,
            StatusCodes.Status409Conflict => ErrorCodes.Conflict,
            >= 500 => ErrorCodes.UpstreamUnavailable,
            _ => ErrorCodes.SapRejected
        }, exception.Message);
    }

    /// <summary>
    /// An outbound HTTP call that failed — keeping the status the upstream gave
    /// when it's a client error instead of flattening everything to 502.
    /// </summary>
    private ApiError FromUpstream(HttpRequestException exception)
    {
        // A request that never got a response has no StatusCode; 0 keeps it out of the 4xx range,
        // so it is reported as 502.
        var sapStatus = (int?)exception.StatusCode ?? 0;

        return sapStatus is >= StatusCodes.Status400BadRequest and < StatusCodes.Status500InternalServerError
            ? sapStatus switch
            {
                StatusCodes.Status401Unauthorized => new ApiError(
                    StatusCodes.Status401Unauthorized, ErrorCodes.Unauthenticated, exception.Message),

                // The read said the record isn't there
                StatusCodes.Status404NotFound => new ApiError(
                    StatusCodes.Status404NotFound, ErrorCodes.NotFound, exception.Message),

                // The system understood the request and refused it; 'sapStatus'
                // carries the actual code
                _ => new ApiError(
                    StatusCodes.Status409Conflict, ErrorCodes.SapRejected, exception.Message)
                {
                    Params = new Dictionary<string, object?> { ["sapStatus"] = sapStatus }
                }
            }
            : new ApiError(
                StatusCodes.Status502BadGateway,
                ErrorCodes.UpstreamUnavailable,
                _messages.Text("SYSTEM.MESSAGES.ERRORS.UPSTREAM_UNAVAILABLE"));
    }

    /// <summary>
    /// Whether the throw site is Beas's own code — an exception the framework
    /// raises (a dictionary lookup, a format error, an enum parse) isn't a
    /// considered statement about the request and should surface as the server
    /// fault it is rather than a 400/404 that misreports it.
    /// </summary>
    private static bool IsThrownByBeas(Exception exception)
    {
        // The first frame whose method isn't declared on an exception type names the real throw
        // site, so constructors and throw helpers in exception classes are skipped over.
        var thrownIn = new StackTrace(exception).GetFrames()
            .Select(frame => frame.GetMethod()?.DeclaringType)
            .FirstOrDefault(type => type is not null && !typeof(Exception).IsAssignableFrom(type));

        // When the trace has no usable frame the name defaults to "System", so an exception whose
        // origin can't be told is treated as the framework's.
        var assembly = thrownIn?.Assembly.GetName().Name ?? nameof(System);

        return !assembly.StartsWith("System", StringComparison.Ordinal) &&
               !assembly.StartsWith("Microsoft", StringComparison.Ordinal) &&
               !assembly.StartsWith("Sap.", StringComparison.Ordinal);
    }

    /// <summary>
    /// Whether the provider's message says a write to a column that won't hold
    /// nothing was refused — the message's own phrase is the identification.
    /// </summary>
    private static bool IsMandatoryColumnViolation(string message) =>
        message.Contains("does not allow nulls", StringComparison.OrdinalIgnoreCase) ||
        message.Contains("cannot insert NULL or update to NULL", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The deepest provider error in the exception's chain — MS SQL Server and SAP
    /// HANA hand back different exception types, but both extend
    /// <see cref="DbException"/>.
    /// </summary>
    private static DbException? InnermostDbException(Exception exception)
    {
        DbException? found = null;

        // The loop keeps walking after a match so the last DbException in the chain wins.
        for (Exception? step = exception; step is not null; step = step.InnerException)
            if (step is DbException db) found = db;

        return found;
    }

    /// <summary>
    /// The property mapped onto the column the provider named in its refusal — the
    /// field the client sends is the one a reader should be pointed at, not the
    /// column's own name.
    /// </summary>
    private static string? PropertyForRefusedColumn(
        string message,
        IReadOnlyList<Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry> entries)
    {
        // The first column named in the message wins, across every failed entry; the column names
        // are matched in either single or double quotes, for the two engines.
        foreach (var entry in entries)
            foreach (var property in entry.Metadata.GetProperties())
            {
                var column = property.GetColumnName();

                if (column is not null &&
                    (message.Contains($"'{column}'", StringComparison.OrdinalIgnoreCase) ||
                     message.Contains($"\"{column}\"", StringComparison.OrdinalIgnoreCase)))
                {
                    return property.Name;
                }
            }

        return null;
    }
}
