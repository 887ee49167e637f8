/*
 * Turns a completed lap into the HTTP submission request and, separately, into normalized car and
 * class labels for display. Build copies the raw track, car and class values straight into the
 * request and only sanitizes floating values, so the three injected normalizers are used only by
 * NormalizeForDisplay. The local cut-rule fields are read from the static
 * LocalSessionRulesRegistry, so the payload reflects whatever rules are set there when Build runs.
 */
using GardaBex.Api.Models;
using GardaBex.Domain;
using GardaBex.Domain.Normalization;

namespace GardaBex.Application;

public sealed class LapPayloadBuilder
{
    private readonly ICarNameNormalizer _carNameNormalizer;
    private readonly ICarClassNormalizer _carClassNormalizer;
    private readonly ICarClassCorrector _carClassCorrector;
    /// <summary>
    /// Kept exactly as given; Build prefixes it with "connector-" to fill LmuVersion.
    /// </summary>
    private readonly string _connectorVersion;

    public LapPayloadBuilder(
        ICarNameNormalizer carNameNormalizer,
        ICarClassNormalizer carClassNormalizer,
        ICarClassCorrector carClassCorrector,
        string connectorVersion)
    {
        _carNameNormalizer = carNameNormalizer;
        _carClassNormalizer = carClassNormalizer;
        _carClassCorrector = carClassCorrector;
        _connectorVersion = connectorVersion;
    }

    public SubmitLapRequest Build(CompletedLap lap)
    {
        ArgumentNullException.ThrowIfNull(lap);

        var fuelLiters = Safe(lap.FuelLiters);
        var fuelCapacity = Safe(lap.FuelCapacity);
        // Capacity is sanitized first, so a zero, negative, NaN or infinite capacity gives 0
        // percent without dividing. For example, 45 liters of 90 gives 50. An infinite quotient
        // from a tiny positive capacity is also reset to 0 by the outer Safe.
        var fuelPercent = fuelCapacity > 0 ? Safe(fuelLiters / fuelCapacity * 100.0) : 0;

        // Raw values are copied into several request fields, and lap and sector times pass through
        // untouched. IsValidLap is the inverse of InPit, which is also sent as 1 or 0. The three
        // LocalCut fields are null when the registry has no current rules or no cut rules.
        var request = new SubmitLapRequest
        {
            TrackCode = lap.TrackRaw,
            TrackName = lap.TrackRaw,
            CarCode = lap.CarRaw,
            CarName = lap.CarRaw,
            CarClass = lap.CarClassRaw,
            CarBrut = lap.CarRaw,
            CarModel = lap.CarModel,
            ModelCar = lap.CarModel,
            LapTimeMs = lap.LapTimeMs,
            Sector1Ms = lap.Sector1Ms,
            Sector2Ms = lap.Sector2Ms,
            Sector3Ms = lap.Sector3Ms,
            FuelPercent = fuelPercent,
            FuelLiters = fuelLiters,
            TireCompound = lap.TireCompound,
            TireWearFl = Safe(lap.TireWearFl),
            TireWearFr = Safe(lap.TireWearFr),
            TireWearRl = Safe(lap.TireWearRl),
            TireWearRr = Safe(lap.TireWearRr),
            AmbientTemp = Safe(lap.AmbientTemp),
            TrackTemp = Safe(lap.TrackTemp),
            TcLevel = lap.TcLevel,
            AbsLevel = lap.AbsLevel,
            StabilityControl = lap.StabilityControl,
            AutoShift = lap.AutoShift,
            AutoClutch = lap.AutoClutch,
            IsValidLap = !lap.InPit, // tour lancé depuis les stands = invalide
            IsOnline = lap.IsOnline,
            SessionType = lap.SessionType.ToString(),
            ServerName = lap.ServerName,
            RacePosition = lap.RacePosition,
            InPit = lap.InPit ? 1 : 0,
            LmuVersion = $"connector-{_connectorVersion}",
            LmuPilotName = lap.LmuPilotName,
            LocalCutRules = LocalSessionRulesRegistry.Current?.CutRules?.Threshold,
            LocalCutRulesLabel = LocalSessionRulesRegistry.Current?.CutRules?.Label,
            LocalCutsAllowed = LocalSessionRulesRegistry.Current?.CutsAllowed,
        };

        return request;
    }

    /// <summary>
    /// Maps NaN and either infinity to 0 so the request carries no non-finite numbers; finite
    /// values, negatives included, pass unchanged.
    /// </summary>
    private static double Safe(double v) => double.IsFinite(v) ? v : 0;

    /// <summary>
    /// Variante pour la couche UI/log : renvoie (CarDisplay nettoyé, ClassDisplay corrigé)
    /// en plus du payload HTTP. Utilisé pour l'affichage local sans pollution du backend.
    /// </summary>
    public (string CarDisplay, string ClassDisplay) NormalizeForDisplay(CompletedLap lap)
    {
        ArgumentNullException.ThrowIfNull(lap);
        // The class is normalized first because the car-name normalizer takes that class as
        // context. The corrector then reconciles the class with the cleaned car name, and none of
        // this reaches the payload.
        var displayClass = _carClassNormalizer.Normalize(lap.CarClassRaw);
        var displayCar = _carNameNormalizer.Normalize(lap.CarRaw, displayClass);
        var correctedClass = _carClassCorrector.Correct(displayCar, displayClass);
        return (displayCar, correctedClass);
    }
}
