public class Tags
{
    /// <summary>
    /// The ground kinds a car can drive on, named as the Unity tags of the ground colliders.
    /// </summary>
    public enum TAG
    {
        Asphalt,
        Grass,
        Sand,
        Snow
    }
}
