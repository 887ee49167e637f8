/*
 * Lists the session kinds; Unknown is the first member, so it is the enum's default value.
 */
namespace GardaBex.Domain;

public enum SessionType
{
    Unknown,
    TestDay,
    Practice,
    Qualifying,
    Warmup,
    Race
}
