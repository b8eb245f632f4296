using System.Text.Json.Serialization;

namespace ValdaVex.Infrastructure.Errors;

/// <summary>
/// B-S-L error body: a stable code, a localized message, optional target/details/params, a trace id,
/// and -- only in development -- an inner error. The status code travels with the HTTP response, never
/// inside the body.
/// </summary>
internal sealed record ApiError(int Status, string Code, string Message)
{
    /// <summary>HTTP status code; carried by the response, never serialized into the body.</summary>
    [JsonIgnore]
    public int Status { get; init; } = Status;

    /// <summary>
    /// Explicit JSON names pin the wire format, so renaming a property or changing the serializer
    /// options leaves the body unchanged.
    /// </summary>
    [JsonPropertyName("code")]
    public string Code { get; init; } = Code;

    [JsonPropertyName("message")]
    public string Message { get; init; } = Message;

    /// <summary>
    /// Omitted when null; callers set it to name the offending field or input.
    /// </summary>
    [JsonPropertyName("target")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Target { get; init; }

    /// <summary>
    /// Omitted when null, so an empty list still serializes as an empty array while null drops the
    /// key.
    /// </summary>
    [JsonPropertyName("details")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<ApiErrorDetail>? Details { get; init; }

    /// <summary>
    /// Omitted when null; carries the same values that were substituted into the message.
    /// </summary>
    [JsonPropertyName("params")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyDictionary<string, object?>? Params { get; init; }

    /// <summary>
    /// Always overwritten by the writer with the request's trace identifier, so values set here are
    /// discarded.
    /// </summary>
    [JsonPropertyName("traceId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? TraceId { get; init; }

    /// <summary>Development-only diagnostics (exception type/message and stack trace).</summary>
    [JsonPropertyName("innererror")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public ApiInnerError? InnerError { get; init; }
}

/// <summary>One per-field validation detail (code/target/message/params).</summary>
internal sealed record ApiErrorDetail(string Code, string? Target, string Message)
{
    [JsonPropertyName("code")]
    public string Code { get; init; } = Code;

    /// <summary>
    /// A detail may apply to the whole request rather than one field, so the target is optional and
    /// omitted when null.
    /// </summary>
    [JsonPropertyName("target")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Target { get; init; } = Target;

    [JsonPropertyName("message")]
    public string Message { get; init; } = Message;

    /// <summary>
    /// Omitted when null, matching the top-level error's params handling.
    /// </summary>
    [JsonPropertyName("params")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyDictionary<string, object?>? Params { get; init; }
}

/// <summary>Development-only exception diagnostics.</summary>
internal sealed record ApiInnerError(string? Type, string Message, string? StackTrace)
{
    [JsonPropertyName("type")]
    public string? Type { get; init; } = Type;

    [JsonPropertyName("message")]
    public string Message { get; init; } = Message;

    /// <summary>
    /// Null when the exception has no stack trace, for example one never thrown.
    /// </summary>
    [JsonPropertyName("stacktrace")]
    public string? StackTrace { get; init; } = StackTrace;
}

/// <summary>The <c>{"error":{...}}</c> envelope every B-S-L failure response uses.</summary>
internal sealed record ApiErrorEnvelope([property: JsonPropertyName("error")] ApiError Error);
