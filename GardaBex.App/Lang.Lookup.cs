using System;
using System.Collections.Generic;

namespace GardaBex.App
{
    /// <summary>
    /// Traductions des textes du connecteur.
    /// Ordre: fr (défaut) → en → es → it → de → nl → da → pt → pl → sk.
    /// </summary>
    internal static partial class Lang
    {
        /// <summary>
        /// Lookup order: the active language first, then French, then the key itself. A key that
        /// exists but lacks both the active language and French returns the key, not some other
        /// language. Returning the key instead of throwing lets a missing text show up in the
        /// interface as its identifier rather than crash the form. Passing a null key throws
        /// ArgumentNullException from Dictionary.TryGetValue.
        /// </summary>
        public static string Get(string key)
        {
            // Several entries hold only "fr" and "en", such as "version_unsupported",
            // "language_active", "btn_delta_cover" and the diag_dialog_* keys. For any of the
            // other eight languages these fall through to French, not English.
            if (Translations.TryGetValue(key, out var langs))
            {
                // CurrentLanguage is a public field, so it can be assigned directly without going
                // through SetLanguage. In that case it may hold a code with no entry in any
                // language, and every lookup then falls back to French. Keys are compared
                // case-sensitively, so "FR" does not match "fr".
                if (langs.TryGetValue(CurrentLanguage, out var value))
                    return value;
                // Fallback FR
                if (langs.TryGetValue("fr", out var frValue))
                    return frValue;
            }
            // The key is returned as-is, so callers cannot tell a missing translation apart from a
            // text that happens to equal its key.
            return key;
        }

        /// <summary>
        /// Returns the text for a key with its {n} placeholders filled from args. Extra arguments
        /// beyond those the template uses are ignored by string.Format. A template with no
        /// placeholders comes back unchanged whatever is passed. Because the two overloads share a
        /// name, a call with a key and no extra arguments binds to Get(string) and skips
        /// formatting. A stored text with literal braces is therefore returned untouched by that
        /// call.
        /// </summary>
        public static string Get(string key, params object[] args)
        {
            // The lookup runs first, so the language choice, the French fallback and the return of
            // the bare key all apply before formatting. An unknown key with no placeholders
            // therefore comes back as the key itself, and it never throws.
            string template = Get(key);
            try
            {
                // Always formats with the invariant culture, so numbers passed as arguments look
                // the same whatever the Windows regional settings are. A decimal lap time such as
                // 83.456 stays "83.456" and never turns into "83,456" on a French or German
                // machine. Callers that want a localised number must format it themselves and pass
                // it in as a string.
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, template, args);
            }
            catch (FormatException)
            {
                // Traduction corrompue (placeholder manquant/en trop) : retourne le template brut
                // plutôt que de faire exploser le formatage UI.
                return template;
            }
        }

        /// <summary>
        /// Only codes that are keys of LanguageFlags are accepted. This keeps CurrentLanguage
        /// inside the ten supported languages, at least when it is set this way. A null, empty or
        /// unknown code is ignored without any error, and the previous language stays active. The
        /// check is case-sensitive, so "EN" is rejected. Texts already shown are not refreshed
        /// here. The "language_active" text tells the user to restart for the change to apply.
        /// </summary>
        public static void SetLanguage(string lang)
        {
            // IsNullOrEmpty is checked before ContainsKey because ContainsKey throws on a null
            // key.
            if (!string.IsNullOrEmpty(lang) && LanguageFlags.ContainsKey(lang))
                CurrentLanguage = lang;
        }
    }
}
