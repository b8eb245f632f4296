namespace BeasBusiness.Services.Repositories.System.Auth;

/// <summary>
/// Resultado da consulta da matriz de configurações de exibição do cliente.
/// </summary>
public class DisplaySettingsResult
{
    /// <summary>
    /// Formato de data: 0 = DD/MM/YYYY, 1 = MM/DD/YYYY, 2 = YYYY/MM/DD.
    /// </summary>
    public short DateFormat { get; set; }

    /// <summary>
    /// Separador de data.
    /// </summary>
    public string DateSeparator { get; set; } = "/";

    /// <summary>
    /// Template de hora: 1 = HH:NN, 2 = HH:NN:SS.SSS, 3 = HH:NN:SS, 4 = HH:NN:SS=D/N.
    /// </summary>
    public string? TimeTemplate { get; set; }

    /// <summary>
    /// Separador decimal.
    /// </summary>
    public string DecimalSeparator { get; set; } = ".";

    /// <summary>
    /// Separador de milhares.
    /// </summary>
    public string ThousandsSeparator { get; set; } = ",";

    /// <summary>
    /// Decimais para valores monetários.
    /// </summary>
    public short AmountDecimals { get; set; }

    /// <summary>
    /// Decimais para preços e taxas unitárias.
    /// </summary>
    public short PriceDecimals { get; set; }

    /// <summary>
    /// Decimais para taxas.
    /// </summary>
    public short RateDecimals { get; set; }

    /// <summary>
    /// Decimais para percentuais.
    /// </summary>
    public short PercentDecimals { get; set; }

    /// <summary>
    /// Decimais para quantidade.
    /// </summary>
    public short QuantityDecimals { get; set; }

    /// <summary>
    /// Decimais para medida.
    /// </summary>
    public short MeasureDecimals { get; set; }

    /// <summary>
    /// Decimais para consulta.
    /// </summary>
    public short QueryDecimals { get; set; }

    /// <summary>
    /// Decimais para segundos na hora.
    /// </summary>
    public short TimeDecimals { get; set; } = 3;

    /// <summary>
    /// Código da moeda do sistema principal.
    /// </summary>
    public string SystemCurrency { get; set; } = string.Empty;

    /// <summary>
    /// Código da moeda local do cliente.
    /// </summary>
    public string LocalCurrency { get; set; } = string.Empty;

    /// <summary>
    /// Moeda padrão sugerida nos documentos.
    /// </summary>
    public string DefaultCurrency { get; set; } = string.Empty;

    /// <summary>
    /// Se o símbolo da moeda deve ser exibido do lado direito.
    /// </summary>
    public bool CurrencyOnRight { get; set; }

    /// <summary>
    /// Código do idioma do usuário.
    /// </summary>
    public short UserLanguageCode { get; set; }

    /// <summary>
    /// Se o custo dos itens é gerenciado por depósito.
    /// </summary>
    public bool ManageItemCostPerWarehouse { get; set; }
}
