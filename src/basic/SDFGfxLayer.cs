/*
 * Declares a layer type with no state and an empty constructor.
 */
namespace OTK3.basic
{
    class SDFGfxLayer
    {
        public SDFGfxLayer()
        {
            
        }
    }
}
