/*
 * Declares a contract that normalizes a raw car name, with the car's class also supplied.
 */
namespace GardaBex.Domain.Normalization;

public interface ICarNameNormalizer
{
    string Normalize(string rawName, string carClass);
}
