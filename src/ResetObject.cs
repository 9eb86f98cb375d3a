/*
 * An empty virtual Reset that derived components can override.
 */
using UnityEngine;

public class ResetObject : MonoBehaviour
{
    public virtual void Reset()
    {
    }
}
