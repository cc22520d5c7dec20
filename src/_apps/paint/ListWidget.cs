/*
 * Lays out a row with an eye button and a layer button inside a rectangle, rebuilt on each resize.
 */
using OpenTK;
using OTK3._main;
using OTK3.basic;
using OTK3.layout;
using OTK3.move;

namespace OTK3._apps.paint
{
    class ListWidget
    {
        Layout layout = new Layout(24);

        public ListWidget()
        {  }

        public void resize(Rect rect)
        {
            layout.clear(rect);
            
            layout.divideH("", "eye:button-|lay:button.", 0, 0, 0);
        }
    }
}
