/*
 * Persistent singleton that holds the current game mode and cup. Start builds the cup from
 * SceneLoader's first scene group, one race per scene. The race index then moves forward through
 * ToNextRace until ClearCup sets it back to zero.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameModeController : MonoBehaviour
{
	public GameMode CurrentMode;

	public Cup CurrentCup;

	public static GameModeController Instance { get; private set; }
	public bool DevModeEnabled { get; set; }

	private void Awake()
	{
		Instance = this;
		DontDestroyOnLoad(gameObject);
	}
	
	private void Start () 
	{
		if (SceneLoader.Instance != null)
		{
			CurrentCup = new Cup { Name = SceneLoader.Instance.Groups[0]};
			var scenes = SceneLoader.Instance.GetGroupScenes(0);

			CurrentCup.Races = new List<Race>(scenes.Count);
			foreach (var scene in scenes)
			{
				CurrentCup.Races.Add(new Race() { Name = scene.VisibleName });
			}
		}

		if (SceneManager.GetActiveScene().name.Equals(Main.MainMenuName))
		{
			return;
		}
	}

	public void SetGameMode(GameMode mode)
	{
		CurrentMode = mode;

		if (UIController.Instance != null)
		{
			UIController.Instance.UpdateGameMode(CurrentMode);
		}
	}

	void Update () 
	{
		switch (CurrentMode)
		{
			case GameMode.Race:
				break;
			case GameMode.TimeTrial:
				break;
			case GameMode.Practice:
				break;
			case GameMode.Challenge:
				break;
			default:
				break;
		}
	}

	public void SaveScores()
	{
	}

	public void ToNextRace()
	{
		// The index stops at the last race: with three races it goes 0, 1, 2 and stays at 2, where
		// IsLastRace returns true.
		if (CurrentCup.CurrentRace < CurrentCup.Races.Count - 1)
		{
			CurrentCup.CurrentRace += 1;
		}
	}

	public bool IsLastRace()
	{
		// With no races, Count - 1 is -1, so this returns true.
		return CurrentCup.CurrentRace >= CurrentCup.Races.Count - 1;
	}

	public void ClearCup()
	{
		CurrentCup.CurrentRace = 0;
		// PlayerPoints and GoalOrder may be null, since the races built in Start set only Name.
		foreach(var race in CurrentCup.Races)
		{
			if (race.PlayerPoints != null)
				race.PlayerPoints.Clear();
			if (race.GoalOrder != null)
				race.GoalOrder.Clear();
		}
	}

}
