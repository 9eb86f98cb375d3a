/*
 * Serializable holder for one scene's star count.
 */
using System;

[Serializable]
public class SceneGates
{
    public int StarCount;
}
