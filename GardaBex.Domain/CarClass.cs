/*
 * Holds the car class names as string constants shared across the domain.
 */
namespace GardaBex.Domain;

public static class CarClass
{
    public const string Hypercar  = "Hypercar";
    public const string LMP2      = "LMP2";
    /// <summary>
    /// The stored values use underscores, unlike the constant names.
    /// </summary>
    public const string LMP2Elms  = "LMP2_ELMS";
    public const string LMP3      = "LMP3";
    public const string GT3       = "GT3";
    public const string GTE       = "GTE";
    public const string SafetyCar = "Safety_Car";
}
