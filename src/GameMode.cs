/// <summary>
/// MainController casts an int to this enum, so the order of the values matters.
/// </summary>
public enum GameMode
{
    Race,
    TimeTrial,
    Practice,
    Challenge,
    Dev
}
