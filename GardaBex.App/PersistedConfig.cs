/*
 * Persisted per-user configuration whose JSON keys come from the JsonPropertyName attributes, not
 * from the property names. Every property is init-only, so a change means building a new record,
 * for example with a with-expression. When a key is absent from the JSON, the property keeps the
 * initializer value written here, so these initializers are also the defaults for older or partial
 * files. The VR values come in two sets of width and offsets per overlay: one used while overlays
 * follow the HMD, the other while VrAnchorFixed is true.
 */
using System.Text.Json.Serialization;

namespace GardaBex.App;

internal sealed record PersistedConfig
{
    [JsonPropertyName("api_url")]              public string ApiUrl { get; init; } = "https://www.racehub.example/api";
    /// <summary>
    /// Defaults to null despite the non-nullable type, so readers must handle a missing key as
    /// null, not as an empty string.
    /// </summary>
    [JsonPropertyName("api_key_encrypted")]    public string EncryptedApiKey { get; init; } = null!;
    /// <summary>
    /// A missing pilot_id reads as 0.
    /// </summary>
    [JsonPropertyName("pilot_id")]             public int PilotId { get; init; }
    [JsonPropertyName("pilot_name")]           public string PilotName { get; init; } = string.Empty;
    [JsonPropertyName("is_tester")]            public bool IsTester { get; init; }
    [JsonPropertyName("is_admin")]             public bool IsAdmin { get; init; }
    [JsonPropertyName("auto_start_with_lmu")]   public bool AutoStartWithLmu { get; init; }
    [JsonPropertyName("minimize_to_tray_on_lmu")] public bool MinimizeToTrayOnLmu { get; init; }
    [JsonPropertyName("language")]             public string Language { get; init; } = "fr";
    /// <summary>Country/team flag code, e.g. "fr", "gb", "us". Empty by default.</summary>
    [JsonPropertyName("nationality")]          public string Nationality { get; init; } = string.Empty;
    [JsonPropertyName("team_name")]            public string TeamName { get; init; } = string.Empty;
    [JsonPropertyName("team_logo")]            public string TeamLogo { get; init; } = string.Empty;

    // VR overlay persisted settings so a demo / repeat session can be
    // configured once and reloaded without re-typing tuning values.
    [JsonPropertyName("vr_overlays_enabled")]  public bool VrOverlaysEnabled { get; init; }
    /// <summary>
    /// Each overlay has a width plus forward (Z), up (Y) and right (X) offsets; the negative
    /// forward default puts the overlay at -1.2 on Z.
    /// </summary>
    [JsonPropertyName("vr_rc_width")]          public float VrRaceControlWidth { get; init; } = 0.9f;
    [JsonPropertyName("vr_rc_forward")]        public float VrRaceControlForwardZ { get; init; } = -1.2f;
    [JsonPropertyName("vr_rc_up")]             public float VrRaceControlUpY { get; init; } = 0.10f;
    [JsonPropertyName("vr_rc_right")]          public float VrRaceControlRightX { get; init; } = 0.0f;
    [JsonPropertyName("vr_rr_width")]          public float VrRaceRadioWidth { get; init; } = 0.7f;
    [JsonPropertyName("vr_rr_forward")]        public float VrRaceRadioForwardZ { get; init; } = -1.2f;
    /// <summary>
    /// With these defaults the race radio sits 0.20 below race control on Y (0.10 versus -0.10) and
    /// 0.3 further along X.
    /// </summary>
    [JsonPropertyName("vr_rr_up")]             public float VrRaceRadioUpY { get; init; } = -0.10f;
    [JsonPropertyName("vr_rr_right")]          public float VrRaceRadioRightX { get; init; } = 0.3f;

    // VR overlay fixed (world-locked) anchor poses, used instead of
    // following the HMD when the anchor is fixed.
    [JsonPropertyName("vr_rc_fix_width")]      public float VrRaceControlFixedWidth { get; init; } = 0.9f;
    [JsonPropertyName("vr_rc_fix_forward")]    public float VrRaceControlFixedForwardZ { get; init; } = -0.8f;
    [JsonPropertyName("vr_rc_fix_up")]         public float VrRaceControlFixedUpY { get; init; } = 0.10f;
    [JsonPropertyName("vr_rc_fix_right")]      public float VrRaceControlFixedRightX { get; init; } = 0.0f;
    [JsonPropertyName("vr_rr_fix_width")]      public float VrRaceRadioFixedWidth { get; init; } = 0.7f;
    [JsonPropertyName("vr_rr_fix_forward")]    public float VrRaceRadioFixedForwardZ { get; init; } = -0.8f;
    /// <summary>
    /// In the fixed set the vertical gap grows to 0.30 (0.10 versus -0.20), and both overlays start
    /// closer, at -0.8 on Z.
    /// </summary>
    [JsonPropertyName("vr_rr_fix_up")]         public float VrRaceRadioFixedUpY { get; init; } = -0.20f;
    [JsonPropertyName("vr_rr_fix_right")]      public float VrRaceRadioFixedRightX { get; init; } = 0.0f;
    /// <summary>True = overlays sit at their fixed poses; false = they follow the HMD.</summary>
    [JsonPropertyName("vr_anchor_fixed")]      public bool VrAnchorFixed { get; init; } = false;
    /// <summary>
    /// Defaults to 60; no range is enforced on this value here.
    /// </summary>
    [JsonPropertyName("beep_volume")]           public int BeepVolume { get; init; } = 60;
    [JsonPropertyName("dc_button_talk")]        public string DcButtonTalk { get; init; } = string.Empty;
    /// <summary>Main window bounds in the normal state; zero size means none saved.</summary>
    [JsonPropertyName("window_left")]           public int WindowLeft { get; init; }
    [JsonPropertyName("window_top")]            public int WindowTop { get; init; }
    /// <summary>
    /// Ints default to 0, so a file with no window keys reads as no saved bounds.
    /// </summary>
    [JsonPropertyName("window_width")]          public int WindowWidth { get; init; }
    [JsonPropertyName("window_height")]         public int WindowHeight { get; init; }
}
