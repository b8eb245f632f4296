namespace BeasBusiness.Others.Response;

/// <summary>The response wrapper SapAttachmentsController returns a single value in.</summary>
public sealed record RENRIZAResponse<T>(T Value);
