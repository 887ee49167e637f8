using GardaBex.Api;
using GardaBex.Domain;
using GardaBex.Persistence;
using Microsoft.Extensions.Logging;

namespace GardaBex.Application;

/// <summary>
/// Pipeline atomique pour un tour :
/// 1. Construit le payload
/// 2. Stocke en pending AVANT l'envoi HTTP
/// 3. Tente la soumission HTTP synchrone
/// 4. En fonction du résultat :
///    - Accepted/Duplicate → supprime du pending
///    - ValidationRejected → supprime du pending (retour serveur 400 = terminal)
///    - TransientFailure → marque l'échec, attend retry
/// </summary>
public sealed class LapSubmissionPipeline
{
    /// <summary>
    /// Émis après qu'un tour a été accepté (ou déjà connu) par le serveur.
    /// </summary>
    public static event EventHandler<CompletedLap>? LapSubmitted;
    private readonly LapPayloadBuilder _builder;
    private readonly IPendingLapsStore _store;
    private readonly IDorrovikApiClient _apiClient;
    private readonly ILogger<LapSubmissionPipeline> _logger;

    public LapSubmissionPipeline(
        LapPayloadBuilder builder,
        IPendingLapsStore store,
        IDorrovikApiClient apiClient,
        ILogger<LapSubmissionPipeline> logger)
    {
        _builder = builder;
        _store = store;
        _apiClient = apiClient;
        _logger = logger;
    }

    /// <summary>
    /// Callers must not be reentrant per lap: each call queues a new pending entry, so calling
    /// twice for one lap stores it twice.
    /// </summary>
    public async Task ProcessAsync(CompletedLap lap, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(lap);

        // 0. Politique de soumission côté connecteur : règles locales hors whitelist → pas de soumission.
        if (LocalSessionRulesRegistry.LocalCutsDisabled)
        {
            _logger.LogWarning(
                "Tour NON soumis : cuts désactivés (online={IsOnline}, server={Server}, track={Track}, timeMs={LapTimeMs}).",
                lap.IsOnline, lap.ServerName, lap.TrackRaw, lap.LapTimeMs);
            return;
        }

        var request = _builder.Build(lap);

        // 1. Stockage durable avant tout appel réseau.
        var id = await _store.EnqueueAsync(request, lap.CapturedAt, cancellationToken).ConfigureAwait(false);

        // 2. Normalisation d'affichage pour le log (ne touche pas le payload HTTP).
        var (carDisplay, classDisplay) = _builder.NormalizeForDisplay(lap);
        _logger.LogInformation(
            "Lap queued id={Id} track={Track} car={Car} (raw={CarRaw}) class={Class} (raw={ClassRaw}) timeMs={LapTimeMs}",
            id, request.TrackName, carDisplay, request.CarBrut, classDisplay, request.CarClass, request.LapTimeMs);

        // 3. Tentative immédiate côté serveur.
        var result = await _apiClient.SubmitLapAsync(request, cancellationToken).ConfigureAwait(false);

        switch (result)
        {
            case SubmitLapResult.Success:
            // A duplicate means the server already holds the lap, so it is treated as success.
            case SubmitLapResult.Duplicate:
                await _store.RemoveAsync(id, cancellationToken).ConfigureAwait(false);
                // Notifie les abonnés.
                // Best-effort : un échec côté abonné ne doit pas casser le pipeline.
                try { LapSubmitted?.Invoke(this, lap); }
                catch (InvalidOperationException) { }
                break;

            // Rejection is final, so the entry is dropped and never retried.
            case SubmitLapResult.ValidationRejected rejected:
                _logger.LogWarning("Lap id={Id} rejected permanently by server: {Reason}", id, rejected.Reason);
                await _store.RemoveAsync(id, cancellationToken).ConfigureAwait(false);
                break;

            // The entry stays queued and the retry worker picks it up on its next tick.
            case SubmitLapResult.TransientFailure transient:
                await _store.MarkFailureAsync(id, transient.Reason, cancellationToken).ConfigureAwait(false);
                break;

            default:
                _logger.LogError("Unhandled submission result type {Type}", result.GetType().Name);
                await _store.MarkFailureAsync(id, "unknown result type", cancellationToken).ConfigureAwait(false);
                break;
        }
    }
}
