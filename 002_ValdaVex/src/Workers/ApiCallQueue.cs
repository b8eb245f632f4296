using System.Threading.Channels;

namespace ValdaVex.Workers;

/// <summary>
/// Kanał łączący producenta wpisów o wywołaniach API (ścieżka żądania — tylko
/// <c>TryWrite</c>, bez I/O) z konsumentem, który zapisuje je w tle.
/// Dzięki temu zapis nie wpływa na czas odpowiedzi serwera.
///
/// Ograniczony (<see cref="Capacity"/>), <c>DropWrite</c> — przy pełnym buforze
/// nowe wpisy są odrzucane zamiast zwiększać zużycie pamięci.
/// </summary>
internal sealed class ApiCallQueue
{
    /// <summary>
    /// Maksymalna liczba wpisów oczekujących w kanale.
    /// </summary>
    private const int Capacity = 10_000;

    /// <summary>
    /// SingleReader = true requires that only one consumer reads from Reader at a time.
    /// </summary>
    private readonly Channel<QueuedApiCall> channel = Channel.CreateBounded<QueuedApiCall>(new BoundedChannelOptions(Capacity)
    {
        FullMode = BoundedChannelFullMode.DropWrite,
        SingleReader = true,
    });

    internal ChannelReader<QueuedApiCall> Reader => channel.Reader;

    /// <summary>
    /// Nieblokujące zapisanie wpisu. Zwraca <c>false</c>, gdy wpis nie został
    /// przyjęty do kanału.
    /// </summary>
    public bool TryEnqueue(string companyDb, BeasBusiness.Models.Analytics.ApiCallDto apiCall)
        => channel.Writer.TryWrite(new QueuedApiCall(companyDb, apiCall));
}

/// <summary>
/// Jednostka pracy przechodząca przez kanał <see cref="ApiCallQueue"/> — wpis
/// o wywołaniu API wraz z bazą firmy (<see cref="CompanyDb"/>), do której należy.
/// </summary>
internal sealed record QueuedApiCall(string CompanyDb, BeasBusiness.Models.Analytics.ApiCallDto ApiCall);
