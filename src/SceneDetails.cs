/*
 * Serializable description of one scene: its names, group, mode, laps, collectable and AI counts,
 * stored progress and three target times.
 */
using System;

[Serializable]
public class SceneDetails
{
    public string SceneName;
    public string VisibleName;
    public int Group;
    public GameMode Mode;
    public SceneStorage Storage;
    public int Laps;
    public int CollectableCount;
    public int AIPlayers;
    public float Target1;
    public float Target2;
    public float Target3;
}
