namespace BeasBusiness.Services.Repositories.System.Auth;

/// <summary>
/// Resultado da chamada de login no Service Layer do SAP Business One.
/// Representa o sucesso ou falha da autenticação.
/// </summary>
public class ServiceLayerLoginResult
{
    /// <summary>
    /// Indica se o login foi bem-sucedido.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// ID da sessão retornado pelo Service Layer. Null se o login falhou.
    /// </summary>
    public string? SessionId { get; set; }

    /// <summary>
    /// Mensagem de erro retornada pelo Service Layer. Null se o login foi bem-sucedido.
    /// </summary>
    public string? Error { get; set; }

    /// <summary>
    /// Código HTTP retornado pelo servidor.
    /// </summary>
    public int StatusCode { get; set; }

    /// <summary>
    /// Timeout da sessão retornado pelo Service Layer (em minutos).
    /// </summary>
    public int SessionTimeout { get; set; }
}
