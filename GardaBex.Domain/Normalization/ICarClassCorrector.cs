/*
 * Declares a contract that returns a car class given a car's name and its current class.
 */
namespace GardaBex.Domain.Normalization;

public interface ICarClassCorrector
{
    string Correct(string carName, string carClass);
}
