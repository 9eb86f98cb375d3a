/// <summary>
/// AudioController finds an AudioItem by name, so each item's name must spell one of these values.
/// </summary>
public class AudioTag
{
    public enum AudioTagEffect
    {
        None,
        Button,
        ButtonSmall,
        Coin,
        EngineStart,
        Failed,
        HighScore,
        HitItem,
        LapChange,
        LevelUnlock,
        PopUp,
        Selection,
        Star1,
        Star2,
        Star3
    }

    /// <summary>
    /// In the order of AudioController.MusicItems: the menu music first, then the race music.
    /// </summary>
    public enum AudioTagMusic
    {
        Menu,
        Ingame
    }
}
