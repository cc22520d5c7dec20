/*
 * Declares sdfPlane as a class with no members.
 */
namespace OTK3.sdf {
    class sdfPlane {
    }
}
