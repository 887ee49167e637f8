using System.Buffers.Binary;
using System.IO.Pipes;
using System.Text;
using System.Text.Json;

namespace GardaBex.App.Vr;

/// <summary>Protocole interne entre l'app (mode VR) et l'hôte overlay VR, sur un pipe d'octets brut.
/// Trame : longueur u32 (LE, type+data) + type u8 + charge utile. Pas d'octet de source (mono app).
/// Images PNG transparentes.</summary>
internal static class VrHostProtocol
{
    public const string HostArg = "--vr-host";

    /// <summary>Borne d'une trame : aucun message de ce protocole (états, transform, images PNG
    /// transparentes) ne peut légitimement approcher 16 Mo. Une longueur supérieure ne peut venir
    /// que d'un processus hostile qui atteint le pipe ou d'un pipe corrompu — l'hôte refuse alors
    /// d'allouer ce buffer.</summary>
    public const int MaxFrameBytes = 16 * 1024 * 1024;

    public enum MsgType : byte
    {
        Status = 1, // hôte → app : état (JSON HostStatus) — pour « hôte prêt / mort »
        Frame = 10, // app → hôte : image keyée : u8 K + clé UTF8 + PNG
        Placement = 11, // app → hôte : PlacementMsg (JSON) place/déplace
        Remove = 12, // app → hôte : RemoveMsg (JSON)
        Recenter = 13, // app → hôte : recentrage à la demande
        Quit = 14, // app → hôte : arrêt propre
    }

    public sealed record HostStatus(string State, string Detail);

    public sealed record PlacementMsg(string Key, bool Fixed, float RightX, float UpY, float ForwardZ, float WidthMeters, float Opacity);

    public sealed record RemoveMsg(string Key);

    public static void Write(PipeStream pipe, object gate, MsgType type, ReadOnlySpan<byte> payload)
    {
        Span<byte> header = stackalloc byte[5];
        // The announced length counts the type byte plus the payload, so a 100-byte payload is
        // announced as 101.
        BinaryPrimitives.WriteInt32LittleEndian(header, payload.Length + 1);
        header[4] = (byte)type;
        // Header, payload and flush stay under one lock so that concurrent writers sharing this
        // gate never interleave frames on the pipe.
        lock (gate)
        {
            pipe.Write(header);
            pipe.Write(payload);
            pipe.Flush();
        }
    }

    public static void WriteJson<T>(PipeStream pipe, object gate, MsgType type, T value)
        => Write(pipe, gate, type, JsonSerializer.SerializeToUtf8Bytes(value));

    // Corps de Frame keyé : u8 K + clé UTF8 (≤ 255) + PNG.
    public static void WriteFrame(PipeStream pipe, object gate, string key, byte[] png)
    {
        var keyBytes = Encoding.UTF8.GetBytes(key);
        // The limit is on UTF-8 bytes, not characters, because the key length is stored in the
        // single byte at body[0].
        if (keyBytes.Length > 255)
        {
            throw new ArgumentException("clé trop longue", nameof(key));
        }

        // For example, key "ab" and a 1000-byte PNG give a 1003-byte body, so the frame header
        // announces 1004.
        var body = new byte[1 + keyBytes.Length + png.Length];
        body[0] = (byte)keyBytes.Length;
        keyBytes.CopyTo(body, 1);
        png.CopyTo(body, 1 + keyBytes.Length);
        Write(pipe, gate, MsgType.Frame, body);
    }

    public static (string Key, ReadOnlyMemory<byte> Png) ParseFrame(byte[] payload)
    {
        var k = payload[0];
        var key = Encoding.UTF8.GetString(payload, 1, k);
        return (key, payload.AsMemory(1 + k));
    }

    /// <summary>Lit une trame complète. Retourne null si le pipe est fermé proprement.</summary>
    public static (MsgType Type, byte[] Payload)? Read(PipeStream pipe)
    {
        Span<byte> header = stackalloc byte[5];
        if (!ReadExact(pipe, header))
        {
            return null;
        }

        var length = BinaryPrimitives.ReadInt32LittleEndian(header);
        // A length below 1 could not hold the type byte and would make the array size at payload
        // allocation negative.
        if (length < 1 || length > MaxFrameBytes)
        {
            throw new InvalidDataException("trame VR invalide (" + length + " o)");
        }

        var payload = new byte[length - 1];
        // A pipe closed partway through a payload also returns null, like a clean close.
        return ReadExact(pipe, payload) ? ((MsgType)header[4], payload) : null;
    }

    private static bool ReadExact(PipeStream pipe, Span<byte> buffer)
    {
        var total = 0;
        while (total < buffer.Length)
        {
            var n = pipe.Read(buffer[total..]);
            // A zero-byte read means the stream ended; shorter reads simply loop.
            if (n == 0)
            {
                return false;
            }

            total += n;
        }

        return true;
    }
}
