// Stand-in for Unity Standard Assets' WaypointCircuit: the component under which a track's triggers sit.
using UnityEngine;

namespace UnityStandardAssets.Utility
{
    public class WaypointCircuit : MonoBehaviour { }
}
