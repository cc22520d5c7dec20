/*
 * Input schemes, numbered implicitly from 0 in declaration order, so inserting one shifts every
 * later value.
 */
namespace OTK3.move {
    public enum InputType {
        WASD,
        CURSORS,
        XZCURSORS,
        XYSTEER,
        XZSTEER,
        XZWASDSTEER,
        XZWASD,
        SIXDOF,
        SIXDOF2,
        SIXDOFLOCK,
        DOLLY,
        FPS,
        AIRPLANE,
    }
}
