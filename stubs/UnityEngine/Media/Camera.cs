// Stand-in for the Unity engine (UnityEngine): Camera; main is the first enabled camera tagged "MainCamera".
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (var o in EngineHost.FindObjects(typeof(Camera)))
                {
                    var c = (Camera)o;
                    if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                }
                return null;
            }
        }
    }
}
