// net48 has no regex source generator. This attribute keeps every [GeneratedRegex] line as
// written, and each partial method below gets its Regex from its own attribute, built once.
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace System.Text.RegularExpressions
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class GeneratedRegexAttribute(string pattern, RegexOptions options = RegexOptions.None) : Attribute
    {
        private static readonly ConcurrentDictionary<string, Regex> _cache = new();

        public string Pattern { get; } = pattern;
        public RegexOptions Options { get; } = options;

        /// <summary>The Regex named by the [GeneratedRegex] on method <paramref name="method"/> of <paramref name="owner"/>.</summary>
        internal static Regex For(Type owner, [CallerMemberName] string method = "") =>
            _cache.GetOrAdd(owner.FullName + "." + method, _ =>
            {
                var attribute = owner.GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)!
                    .GetCustomAttribute<GeneratedRegexAttribute>()!;
                return new Regex(attribute.Pattern, attribute.Options);
            });
    }
}

namespace GardaBex.Domain
{
    public static partial class RegexPatterns
    {
        public static partial Regex Z06SteamPrefix() => GeneratedRegexAttribute.For(typeof(RegexPatterns));
        public static partial Regex Gmr001PlayerName() => GeneratedRegexAttribute.For(typeof(RegexPatterns));
        public static partial Regex WrtWord() => GeneratedRegexAttribute.For(typeof(RegexPatterns));
        public static partial Regex BmwWord() => GeneratedRegexAttribute.For(typeof(RegexPatterns));
        public static partial Regex SteamIdSuffix() => GeneratedRegexAttribute.For(typeof(RegexPatterns));
        public static partial Regex LabelBeforeSteamHash() => GeneratedRegexAttribute.For(typeof(RegexPatterns));
        public static partial Regex NonIndividualHint() => GeneratedRegexAttribute.For(typeof(RegexPatterns));
        public static partial Regex SolidTeamHint() => GeneratedRegexAttribute.For(typeof(RegexPatterns));
        public static partial Regex CarModel911Gt3R() => GeneratedRegexAttribute.For(typeof(RegexPatterns));
        public static partial Regex CarModel720S() => GeneratedRegexAttribute.For(typeof(RegexPatterns));
        public static partial Regex CarModelM4Gt3() => GeneratedRegexAttribute.For(typeof(RegexPatterns));
    }
}

namespace GardaBex.Domain.Normalization
{
    public sealed partial class CarClassCorrector
    {
        private static partial Regex BmwM4Gt3Pattern() => GeneratedRegexAttribute.For(typeof(CarClassCorrector));
        private static partial Regex Porsche911RsrPattern() => GeneratedRegexAttribute.For(typeof(CarClassCorrector));
        private static partial Regex Ferrari488GtePattern() => GeneratedRegexAttribute.For(typeof(CarClassCorrector));
        private static partial Regex VantageAmrPattern() => GeneratedRegexAttribute.For(typeof(CarClassCorrector));
        private static partial Regex LmGtPattern() => GeneratedRegexAttribute.For(typeof(CarClassCorrector));
        private static partial Regex VantageAmrLmGtPattern() => GeneratedRegexAttribute.For(typeof(CarClassCorrector));
        private static partial Regex CorvetteC8rPattern() => GeneratedRegexAttribute.For(typeof(CarClassCorrector));
        private static partial Regex CorvetteZ06Pattern() => GeneratedRegexAttribute.For(typeof(CarClassCorrector));
        private static partial Regex GenesisPattern() => GeneratedRegexAttribute.For(typeof(CarClassCorrector));
    }

    public sealed partial class CarNameNormalizer
    {
        private static partial Regex WrtPattern() => GeneratedRegexAttribute.For(typeof(CarNameNormalizer));
        private static partial Regex BmwPattern() => GeneratedRegexAttribute.For(typeof(CarNameNormalizer));
        private static partial Regex CarNumberPattern() => GeneratedRegexAttribute.For(typeof(CarNameNormalizer));
        private static partial Regex BeforeHashPattern() => GeneratedRegexAttribute.For(typeof(CarNameNormalizer));
        private static partial Regex GenericTeamWordsPattern() => GeneratedRegexAttribute.For(typeof(CarNameNormalizer));
        private static partial Regex CustomOrTeamPattern() => GeneratedRegexAttribute.For(typeof(CarNameNormalizer));
        private static partial Regex Porsche911Gt3RCodePattern() => GeneratedRegexAttribute.For(typeof(CarNameNormalizer));
        private static partial Regex Mclaren720SCodePattern() => GeneratedRegexAttribute.For(typeof(CarNameNormalizer));
        private static partial Regex BmwM4Gt3CodePattern() => GeneratedRegexAttribute.For(typeof(CarNameNormalizer));
        private static partial Regex Ferrari296Gt3CodePattern() => GeneratedRegexAttribute.For(typeof(CarNameNormalizer));
        private static partial Regex HuracanCodePattern() => GeneratedRegexAttribute.For(typeof(CarNameNormalizer));
        private static partial Regex AmgGt3CodePattern() => GeneratedRegexAttribute.For(typeof(CarNameNormalizer));
        private static partial Regex VantageGt3CodePattern() => GeneratedRegexAttribute.For(typeof(CarNameNormalizer));
        private static partial Regex AmrGt3CodePattern() => GeneratedRegexAttribute.For(typeof(CarNameNormalizer));
        private static partial Regex AudiR8CodePattern() => GeneratedRegexAttribute.For(typeof(CarNameNormalizer));
        private static partial Regex CorvetteCodePattern() => GeneratedRegexAttribute.For(typeof(CarNameNormalizer));
        private static partial Regex MustangCodePattern() => GeneratedRegexAttribute.For(typeof(CarNameNormalizer));
        private static partial Regex LexusRcFCodePattern() => GeneratedRegexAttribute.For(typeof(CarNameNormalizer));
        private static partial Regex NissanGtrCodePattern() => GeneratedRegexAttribute.For(typeof(CarNameNormalizer));
    }
}
