/*
 * Kinds of distance mesh: NONE is 0, GROUP is 1, and the six shapes follow in order.
 */
namespace OTK3.mesh {
    /// <summary>
    /// distance meshes
    /// </summary>
    public enum MeshType {
        NONE,
        GROUP,
        BOX,
        ELLIPSOID,
        CYLINDER,
        CAPSULE,
        CONE,
        PYRAMID,
    }
}
