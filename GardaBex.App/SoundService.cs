using System.Media;

namespace GardaBex.App;

/// <summary>
/// Short synthesized cues: the ready chime when LMU starts and the beeps for a record lap (also
/// the "test" button). Tones are built as in-memory WAV data scaled by <see cref="Volume"/> and
/// played on a background thread, so the UI never waits and a machine without audio stays silent.
/// </summary>
internal static class SoundService
{
    private const int SampleRate = 22050;
    private static int _volume = ReadPersistedVolume();

    /// <summary>Beep volume in percent (0 = mute, 100 = full scale); starts from config.json.</summary>
    public static int Volume
    {
        get => _volume;
        set => _volume = Math.Clamp(value, 0, 100);
    }

    /// <summary>Two rising tones: the connector is ready for the game session.</summary>
    public static void PlayReadySound() => Play([(660, 120), (0, 40), (880, 180)]);

    /// <summary>One short high beep per count, e.g. 3 for a category record.</summary>
    public static void PlayRecordBeeps(int count)
    {
        var tones = new List<(int Hz, int Ms)>();
        for (var i = 0; i < count; i++)
        {
            if (i > 0) tones.Add((0, 90));
            tones.Add((1200, 110));
        }
        Play(tones);
    }

    private static void Play(IReadOnlyList<(int Hz, int Ms)> tones)
    {
        var volume = _volume;
        if (volume <= 0 || tones.Count == 0) return;
        var wav = BuildWav(tones, volume / 100.0);
        var thread = new Thread(() =>
        {
            try
            {
                using var ms = new MemoryStream(wav);
                using var player = new SoundPlayer(ms);
                player.PlaySync();
            }
            catch (Exception ex)
            {
                // No audio device (or none the runtime can open): the cue is skipped.
                Serilog.Log.Debug(ex, "Son : lecture impossible.");
            }
        }) { IsBackground = true, Name = "DORROVIK.Sound" };
        thread.Start();
    }

    /// <summary>16-bit mono PCM WAV; a 0 Hz entry is silence. Each tone fades in and out over 5 ms to avoid clicks.</summary>
    internal static byte[] BuildWav(IReadOnlyList<(int Hz, int Ms)> tones, double gain)
    {
        var samples = new List<short>();
        var fade = SampleRate / 200;
        foreach (var (hz, ms) in tones)
        {
            var n = SampleRate * ms / 1000;
            for (var i = 0; i < n; i++)
            {
                var env = Math.Min(1.0, Math.Min(i, n - 1 - i) / (double)fade);
                var v = hz == 0 ? 0 : Math.Sin(2 * Math.PI * hz * i / SampleRate) * env * gain * 0.8;
                samples.Add((short)(v * short.MaxValue));
            }
        }
        using var wavStream = new MemoryStream();
        using var w = new BinaryWriter(wavStream);
        var dataBytes = samples.Count * 2;
        w.Write("RIFF"u8.ToArray());
        w.Write(36 + dataBytes);
        w.Write("WAVEfmt "u8.ToArray());
        w.Write(16);
        w.Write((short)1);          // PCM
        w.Write((short)1);          // mono
        w.Write(SampleRate);
        w.Write(SampleRate * 2);    // byte rate
        w.Write((short)2);          // block align
        w.Write((short)16);         // bits per sample
        w.Write("data"u8.ToArray());
        w.Write(dataBytes);
        foreach (var s in samples) w.Write(s);
        w.Flush();
        return wavStream.ToArray();
    }

    private static int ReadPersistedVolume()
    {
        try { return Math.Clamp(ProtectedConfigStore.Load().BeepVolume, 0, 100); }
        catch (IOException) { return 60; }
        catch (UnauthorizedAccessException) { return 60; }
    }
}
