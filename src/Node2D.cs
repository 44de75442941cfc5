namespace ValsaRa
{
    /// <summary>
    /// A node placed in 2D space; Sprite derives from it.
    /// </summary>
    public class Node2D : Node
    {
    }
}
