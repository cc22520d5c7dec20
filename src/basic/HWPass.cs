/*
 * Holds no state; the constructor ignores its fill mode argument.
 */
namespace OTK3.basic {
    using OpenTK;

    class HWPass
    {

        public HWPass(FillMode fillMode)
        {

        }

    }
}
