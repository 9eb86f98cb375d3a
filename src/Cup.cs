/*
 * Holds a named list of races with an index to the current one. GetCurrentRace throws if
 * CurrentRace falls outside Races.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Cup {

    public string Name;
	public List<Race> Races;

	public int CurrentRace;

    public Race GetCurrentRace()
    {
		return Races[CurrentRace];
    }
}

[Serializable]
public class Race
{
	public string Name;
	public List<int> GoalOrder;
	public Dictionary<int, int> PlayerPoints;
}
