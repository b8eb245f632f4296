namespace BeasBusiness.Models;

/// <summary>
/// DTO que representa as credenciais de login para autenticação na API.
/// </summary>
public class LoginDto
{
    /// <summary>
    /// Nome do banco de dados da empresa.
    /// </summary>
    public required string CompanyDB { get; set; }
    /// Nome de usuário para login.
    public required string UserName { get; set; }

    /// Senha do usuário para login.
    public string? Password { get; set; }

    /// <summary>
    /// Optional alternative to Password; the shown code does not say which of the two login
    /// requires.
    /// </summary>
    public string? ApiKey { get; set; }

    /// <summary>
    /// Sent by the frontend at login and echoed back as LoginResponseDto.WebVersion.
    /// </summary>
    public long? WebVersionNum { get; set; }
}

/// <summary>
/// DTO que representa a resposta do endpoint de login.
/// </summary>
public class LoginResponseDto
{
    /// <summary>
    /// Indica se o login foi bem-sucedido.
    /// </summary>
    public bool Success { get; set; }
    
    /// <summary>
    /// ID da sessão gerada no login.
    /// </summary>
    public string? SessionId { get; set; }

    /// <summary>
    /// Código do usuário logado.
    /// </summary>
    public string? UserCode { get; set; }

    /// <summary>
    /// Nome do usuário logado.
    /// </summary>
    public string? UserName { get; set; }
    
    /// <summary>
    /// ID do funcionário logado.
    /// </summary>
    public int? EmployeeId { get; set; }

    /// <summary>
    /// Nome do funcionário logado.
    /// </summary>
    public string? EmployeeName { get; set; }
    
    /// <summary>
    /// Foto do funcionário logado.
    /// </summary>
    public string? EmployeePicture { get; set; }
        
    /// <summary>
    /// Mensagem de erro caso o login falhe.
    /// </summary>
    public string? Error { get; set; }

    /// <summary>
    /// Versão do backend (beasVersion) no banco de dados da empresa. Null se tabela @BEAS_VERSION não existir.
    /// </summary>
    public long? BeasVersion { get; set; }

    /// <summary>
    /// Versão mínima esperada pelo frontend (enviada pelo cliente no login). Null se frontend não informou.
    /// </summary>
    public long? WebVersion { get; set; }

    /// <summary>
    /// Configurações de exibição padronizadas da empresa (formatos, separadores, decimais).
    /// </summary>
    public DisplaySettingsDto? DisplaySettings { get; set; }

    /// <summary>
    /// Status das migrations do schema da empresa.
    /// </summary>
    public SchemaStatusDto? SchemaStatus { get; set; }
}

/// <summary>
/// Status das migrations do schema de uma empresa.
/// </summary>
public class SchemaStatusDto
{
    /// <summary>
    /// Versão atual do schema aplicada na empresa.
    /// </summary>
    public string? CurrentVersion { get; set; }

    /// <summary>
    /// Quantidade de migrations pendentes de aplicação.
    /// </summary>
    public int PendingCount { get; set; }
}

/// <summary>
/// DTO que representa a resposta do endpoint de logout.
/// </summary>
public class LogoutResponseDto
{
    /// <summary>
    /// Mensagem de sucesso ou informação sobre o logout.
    /// </summary>
    public required string Message { get; set; }
}

/// <summary>
/// DTO que representa a resposta do endpoint de validação de token.
/// </summary>
public class ValidateResponseDto
{
    /// <summary>
    /// Banco de dados da empresa depois de validar ou atualizar a sessão.
    /// </summary>
    public required string CompanyDB { get; set; } = string.Empty;

    /// <summary>
    /// Código do usuário logado na sessão validada.
    /// </summary>
    public required string UserCode { get; set; } = string.Empty;

    /// <summary>
    /// Nome do usuário logado na sessão validada.
    /// </summary>
    public required string UserName { get; set; } = string.Empty;

    /// <summary>
    /// ID do funcionário associado ao usuário da sessão.
    /// </summary>
    public int? EmployeeId { get; set; }

    /// <summary>
    /// Nome do funcionário associado ao usuário da sessão.
    /// </summary>
    public string? EmployeeName { get; set; }

    /// <summary>
    /// Foto do funcionário associado ao usuário da sessão.
    /// </summary>
    public string? EmployeePicture { get; set; }

    /// <summary>
    /// Configurações de exibição da empresa para montar locale no frontend.
    /// </summary>
    public DisplaySettingsDto? DisplaySettings { get; set; }
}

/// <summary>
/// DTO que representa o pedido de login via provedor externo (Google, Microsoft).
/// </summary>
public class ExternalLoginDto
{
    /// <summary>
    /// Nome do banco de dados da empresa.
    /// </summary>
    public required string CompanyDB { get; set; }

    /// <summary>
    /// Provedor externo (google ou microsoft).
    /// </summary>
    public required string Provider { get; set; }

    /// <summary>
    /// Authorization code recebido do callback do provedor externo.
    /// </summary>
    public required string AuthorizationCode { get; set; }

    /// <summary>
    /// Code verifier do PKCE gerado pelo backend.
    /// </summary>
    public required string CodeVerifier { get; set; }

    /// <summary>
    /// Redirect URI usado no authorization code flow.
    /// </summary>
    public required string RedirectUri { get; set; }
}

/// <summary>
/// DTO que representa um mapeamento de usuário OCP externo para SAP Business One.
/// </summary>
public class ExternalUserMappingDto
{
    /// <summary>
    /// Código do mapeamento (auto-generated).
    /// </summary>
    public required string Code { get; set; }

    /// <summary>
    /// Nome amigável para exibição.
    /// </summary>
    public required string Name { get; set; }

    /// <summary>
    /// Provedor de identidade (google, microsoft).
    /// </summary>
    public required string Provider { get; set; }

    /// <summary>
    /// ID único do usuário no provedor externo.
    /// </summary>
    public required string ProviderUserId { get; set; }

    /// <summary>
    /// Endereço de email do usuário no provedor externo.
    /// </summary>
    public required string Email { get; set; }

    /// <summary>
    /// Código do usuário no SAP Business One.
    /// </summary>
    public required int SapUserCode { get; set; }
}

/// <summary>
/// DTO que representa a resposta com dados públicos para autenticação externa.
/// </summary>
public class ExternalAuthConfigDto
{
    /// <summary>
    /// Configuração pública do provedor Google.
    /// </summary>
    public ExternalProviderConfigDto? Google { get; set; }

    /// <summary>
    /// Configuração pública do provedor Microsoft.
    /// </summary>
    public ExternalProviderConfigDto? Microsoft { get; set; }
}

/// <summary>
/// Configuração pública de um provedor de autenticação externo.
/// </summary>
public class ExternalProviderConfigDto
{
    /// <summary>
    /// Client ID público do provedor.
    /// </summary>
    public required string ClientId { get; set; }

    /// <summary>
    /// Redirect URI configurado para o authorization code flow.
    /// </summary>
    public required string RedirectUri { get; set; }

    /// <summary>
    /// Tenant ID público (apenas Microsoft).
    /// </summary>
    public string? TenantId { get; set; }
}

/// <summary>
/// Resposta da troca de authorization code por tokens em um provedor externo.
/// </summary>
public class ExternalTokenResponse
{
    /// <summary>
    /// Access token emitido pelo provedor.
    /// </summary>
    public string? AccessToken { get; set; }

    /// <summary>
    /// ID token emitido pelo provedor.
    /// </summary>
    public string? IdToken { get; set; }

    /// <summary>
    /// Refresh token emitido pelo provedor, quando disponível.
    /// </summary>
    public string? RefreshToken { get; set; }

    /// <summary>
    /// Tempo em segundos até o access token expirar.
    /// </summary>
    public int ExpiresIn { get; set; }
}

/// <summary>
/// Dados básicos do usuário retornados pelo provedor de identidade.
/// </summary>
public class ExternalUserInfo
{
    /// <summary>
    /// Identificador único do usuário no sistema externo.
    /// </summary>
    public required string Id { get; set; }

    /// <summary>
    /// Endereço de email do usuário.
    /// </summary>
    public required string Email { get; set; }

    /// <summary>
    /// Nome do usuário quando disponível.
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Foto do usuário quando disponível.
    /// </summary>
    public string? Picture { get; set; }
}

/// <summary>
/// Company display settings; defaults apply when no value is set: "/" date separator, "." decimal,
/// "," thousands, "en" language.
/// </summary>
public class DisplaySettingsDto
{
    /// <summary>
    /// A numeric code; DateFormatString carries the pattern as text.
    /// </summary>
    public int DateFormat { get; set; }
    public string DateFormatString { get; set; } = string.Empty;
    public string DateSeparator { get; set; } = "/";
    public string DecimalSeparator { get; set; } = ".";
    public string ThousandsSeparator { get; set; } = ",";
    /// <summary>
    /// Decimal place counts for each value kind; an unset count stays 0.
    /// </summary>
    public int AmountDecimals { get; set; }
    public int PriceDecimals { get; set; }
    public int RateDecimals { get; set; }
    public int PercentDecimals { get; set; }
    public int QuantityDecimals { get; set; }
    public int MeasureDecimals { get; set; }
    public int QueryDecimals { get; set; }
    public int TimeDecimals { get; set; }
    /// <summary>
    /// True puts the currency symbol after the amount.
    /// </summary>
    public bool CurrencyOnRight { get; set; }
    public string SystemCurrency { get; set; } = string.Empty;
    public string LocalCurrency { get; set; } = string.Empty;
    public string DefaultCurrency { get; set; } = string.Empty;
    public string UserLanguage { get; set; } = "en";
    public string? TimeTemplate { get; set; }
}
