using OpenTK;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace OTK3.move {
    /// <summary>
    /// The numbers match CollState, so a cast keeps the meaning.
    /// </summary>
    internal enum CollisionState {
        /// <summary>
        /// release button first
        /// </summary>
        Leave = 0,
        /// <summary>
        /// intersect pointed object for instantiation
        /// </summary>
        Touching = 1,
        /// <summary>
        /// intersect pointed object for translation
        /// </summary>
        Enter = 2,
        /// <summary>
        /// create new item
        /// </summary>
        Create = 3,
    }
}
