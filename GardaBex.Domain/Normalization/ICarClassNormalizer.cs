/*
 * Declares a contract that maps a raw class string to a normalized class string.
 */
namespace GardaBex.Domain.Normalization;

public interface ICarClassNormalizer
{
    string Normalize(string rawClass);
}
