using System;
using GardaBex.Api.Models;
using GardaBex.Domain;
using GardaBex.Domain.Normalization;

namespace GardaBex.Application;

/// <summary>
/// Maps a detected lap to the submit request. Safe turns NaN and infinities into 0 so they never
/// reach the request.
/// </summary>
public sealed class LapPayloadBuilder
{
    private readonly ICarNameNormalizer _carNameNormalizer;
    private readonly ICarClassNormalizer _carClassNormalizer;
    private readonly ICarClassCorrector _carClassCorrector;
    private readonly string _connectorVersion;

    public LapPayloadBuilder(ICarNameNormalizer carNameNormalizer, ICarClassNormalizer carClassNormalizer, ICarClassCorrector carClassCorrector, string connectorVersion)
    {
        _carNameNormalizer = carNameNormalizer;
        _carClassNormalizer = carClassNormalizer;
        _carClassCorrector = carClassCorrector;
        _connectorVersion = connectorVersion;
    }

    // Snake_case mirror aliases stay beside the canonical camelCase names: nested
    // gateway serializers follow the C++ client contract (GatewayDataConverter)
    // and must not depend on property-naming policy to populate mirrors.
    public SubmitLapRequest Build(CompletedLap lap)
    {
        ArgumentNullException.ThrowIfNull(lap);
        var fuelLiters = Safe(lap.FuelLiters);
        var fuelCapacity = Safe(lap.FuelCapacity);
        // Percent when capacity is known. Unknown capacity cannot fabricate litres;
        // DORROVIK uses liters = percent × 0.01 × referenceCapacity only when this is absent.
        var fuelPercent = fuelCapacity > 0 ? Safe(fuelLiters / fuelCapacity * 100.0) : (double?)null;
        return new SubmitLapRequest
        {
            TrackCode = lap.TrackRaw ?? "",
            TrackName = lap.TrackRaw ?? "",
            CarCode = lap.CarRaw ?? "",
            CarName = lap.CarRaw ?? "",
            CarClass = lap.CarClassRaw ?? "",
            CarBrut = lap.CarRaw ?? "",
            CarModel = lap.CarModel,
            ModelCar = lap.CarModel,
            LapTimeMs = lap.LapTimeMs,
            Sector1Ms = lap.Sector1Ms,
            Sector2Ms = lap.Sector2Ms,
            Sector3Ms = lap.Sector3Ms,
            FuelPercent = fuelPercent,
            FuelLiters = fuelLiters,
            TireCompound = lap.TireCompound ?? "",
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
            // Lap is validated by the detector; simulator pit state is diagnostic only.
            IsValidLap = true,
            IsOnline = lap.IsOnline,
            SessionType = lap.SessionType.ToString(),
            ServerName = lap.ServerName ?? "",
            RacePosition = lap.RacePosition,
            InPit = lap.InPit == true ? 1 : 0,
            // Platform tag: strict gateway deserializers need a string field here.
            LmuVersion = $"connector-{_connectorVersion}",
            LmuPilotName = lap.LmuPilotName,
            // Cut rules from the external plugin API; null when the
            // API is unavailable so the server keeps its own checks.
            LocalCutRules = LocalSessionRulesRegistry.Current?.CutRules?.Cut,
            LocalCutRulesLabel = LocalSessionRulesRegistry.Current?.CutRules?.Label,
            LocalCutsAllowed = LocalSessionRulesRegistry.Current?.CutsAllowed
        };
    }

    public (string CarModel, string CarClass) NormalizeForDisplay(CompletedLap lap)
    {
        ArgumentNullException.ThrowIfNull(lap);
        // The class is normalized first because name normalization and correction both take it as
        // input.
        var normalizedClass = _carClassNormalizer.Normalize(lap.CarClassRaw);
        var normalizedCarModel = _carNameNormalizer.Normalize(lap.CarRaw, normalizedClass);
        var correctedClass = _carClassCorrector.Correct(normalizedCarModel, normalizedClass);
        return (normalizedCarModel, correctedClass);
    }

    private static double Safe(double v) => double.IsFinite(v) ? v : 0.0;
}
