using System.Collections.Generic;
using Ricimi;
using UnityEngine;

/// <summary>
/// Lives in the Init scene. The menus register here; they are hidden while a track is loaded
/// beside Init and shown again when the race is left.
/// </summary>
public class Main : MonoBehaviour
{
    public const string MainMenuName = "Init";

    public static Main Instance { get; private set; }

    /// <summary>
    /// Covers the screen from FakeFadeIn until StartLevel, while the track loads.
    /// </summary>
    public GameObject LoadingCover;

    public string CurrentScene { get; set; }

    /// <summary>
    /// A pause stops game time.
    /// </summary>
    public bool IsPaused { get { return Time.timeScale == 0f; } }

    public bool InMenu { get { return _menus.Exists(x => x != null && x.gameObject.activeInHierarchy); } }

    private readonly List<ControllerBase> _menus = new List<ControllerBase>();

    /// <summary>
    /// Must run before the menus' Awake, where they register.
    /// </summary>
    void Awake()
    {
        Instance = this;
    }

    public void AddMenuBase(ControllerBase menu)
    {
        if (!_menus.Contains(menu))
            _menus.Add(menu);
    }

    public void HideMenu(MenuType type)
    {
        foreach (var menu in _menus.FindAll(x => x != null && x.Type == type))
            menu.gameObject.SetActive(false);
    }

    /// <summary>
    /// MainController.OnEnable then restores the panel the race was started from.
    /// </summary>
    public void ShowMenu(MenuType type)
    {
        foreach (var menu in _menus.FindAll(x => x != null && x.Type == type))
            menu.gameObject.SetActive(true);
    }

    public void FakeFadeIn()
    {
        if (LoadingCover != null)
            LoadingCover.SetActive(true);
    }

    /// <summary>
    /// Closes every pop-up left open in the menu's pop-up container.
    /// </summary>
    public void ClearPopUps()
    {
        if (MenuPopUpContainer.Instance == null) return;
        foreach (var popup in MenuPopUpContainer.Instance.GetComponentsInChildren<Popup>())
            popup.Close();
    }

    /// <summary>
    /// Called by SceneLoader once the track is loaded: lifts the cover, sets the track's mode and
    /// starts the countdown.
    /// </summary>
    public void StartLevel()
    {
        if (LoadingCover != null)
            LoadingCover.SetActive(false);
        GameModeController.Instance.SetGameMode(SceneLoader.Instance.Mode);
        if (UIController.Instance != null)
            UIController.Instance.StartCountDown();
    }

    public void ResumeGame(bool playSound)
    {
        Time.timeScale = 1f;
        if (playSound)
            AudioController.Instance.Play(AudioTag.AudioTagEffect.ButtonSmall);
    }
}
