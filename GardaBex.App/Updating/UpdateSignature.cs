using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace GardaBex.App.Updating;

/// <summary>
/// Verifies that an update offered by the manifest is genuine before the installer is run.
/// The manifest is served over HTTPS but carries no signature of its own, so anyone able to
/// modify the publish directory could otherwise point clients at an arbitrary installer.
/// A signature from any one of the trusted keys is accepted.
/// </summary>
internal static class UpdateSignature
{
    private static readonly string[] TrustedPublicKeys =
    {
        // ECDSA P-256 public key.
        "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAECCfWVz+/I6mugIp1gvf7nLhavWSu7RR/ehJ/agiQexfRnOIBd0IS4O+SFW/vUoaDGIUD7L7rWvz9BGTaGUTShQ==",
        // ECDSA P-256 public key.
        "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEaCdmozuzWu8wxjzH3N918PxFnvFNKlLBcL1R7enlsSHicE851vBJPIssBLQFkcA+siycnzeEUOy32agtzXLjaQ==",
    };
    private const string MessagePrefix = "GARDABEX-UPDATE|v1|";

    /// <summary>
    /// The signer must sign exactly this string: prefix, trimmed version, then lowercase hex. For
    /// example, version " 1.2 " signs as GARDABEX-UPDATE|v1|1.2|&lt;hash&gt;.
    /// </summary>
    public static string BuildMessage(string version, string sha256Hex) =>
        MessagePrefix + version.Trim() + "|" + sha256Hex.ToLowerInvariant();

    public static string ComputeSha256Hex(string filePath)
    {
        using var stream = File.OpenRead(filePath);
        // Lowercase hex keeps this in step with the normalisation in BuildMessage.
        return Convert.ToHexString(SHA256.HashData(stream)).ToLower(CultureInfo.InvariantCulture);
    }

    public static bool IsValid(string version, string filePath, string signatureBase64, out string reason)
    {
        if (string.IsNullOrWhiteSpace(signatureBase64))
        {
            reason = "signature absente";
            return false;
        }

        byte[] signature;
        try
        {
            // Surrounding whitespace is trimmed first. Any other bad Base64 is reported as a
            // reason rather than thrown.
            signature = Convert.FromBase64String(signatureBase64.Trim());
        }
        catch (FormatException)
        {
            reason = "signature illisible";
            return false;
        }

        // The hash comes from the downloaded file itself, so the signature binds its contents. A
        // missing or unreadable file throws here instead of returning false.
        var message = Encoding.UTF8.GetBytes(BuildMessage(version, ComputeSha256Hex(filePath)));

        foreach (var keyBase64 in TrustedPublicKeys)
        {
            var verifier = Org.BouncyCastle.Security.SignerUtilities.GetSigner("SHA-256withECDSA");
            verifier.Init(false, Org.BouncyCastle.Security.PublicKeyFactory.CreateKey(Convert.FromBase64String(keyBase64)));
            verifier.BlockUpdate(message, 0, message.Length);

            // Signatures must be DER-encoded sequences. A raw fixed-length r||s signature fails to
            // verify here.
            if (verifier.VerifySignature(signature))
            {
                reason = string.Empty;
                return true;
            }
        }

        reason = "signature invalide";
        return false;
    }
}
