using UnityEngine;

namespace GameHost
{
    /// <summary>
    /// Scene builders: each creates the few objects a scene holds and wires their Inspector fields.
    /// </summary>
    public static partial class Scenes
    {
        public static void Register(string arg)
        {
        }
    }
}
