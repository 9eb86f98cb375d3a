/// <summary>
/// Menu groups Main can hide or show together, matched by each menu's Type.
/// </summary>
public enum MenuType
{
    Main,
    Options,
    Achievements,
    GroupSelection,
    TrackSelection,
    Ingame
}
