/*
 * Declares a class whose constructor takes a width and height and has an empty body.
 */
using OTK3.basic;
using OpenTK;
using OTK3.mesh;

namespace OTK3._apps.paint
{
    class PaintMap
    {
        public PaintMap(int w, int h)
        {
            
        }
    }
}
