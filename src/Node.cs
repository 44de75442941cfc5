using System;

namespace ValsaRa
{
    /// <summary>
    /// Base of the scene nodes: subclasses override _Ready for their set-up and Duplicate to copy
    /// their own properties onto the new node.
    /// </summary>
    public class Node
    {
        public virtual void _Ready()
        {
        }

        // Returns a new node of the same runtime type, so a subclass can cast it to its own type.
        public virtual Node Duplicate() => (Node)Activator.CreateInstance(GetType());
    }
}
