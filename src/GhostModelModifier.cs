/*
 * Shows the child of RootTransform whose sibling position equals the given id and hides the rest;
 * an id outside the children's range hides them all.
 */
using UnityEngine;

public class GhostModelModifier : MonoBehaviour
{
    public Transform RootTransform;

    private int _currentCarIndex;

    private void SetMainPart()
    {        
        var index = 0;

        foreach (Transform child in RootTransform)
        {
            child.gameObject.SetActive(index == _currentCarIndex);
            index++;
        }
    }

    public void UpdateGhost(int id)
    {
        _currentCarIndex = id;
        SetMainPart();
    }
}
