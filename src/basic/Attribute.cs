/*
 * Holds a position and a length as two integers, set once in the constructor and exposed only
 * through read-only properties.
 */
using System;

namespace OTK3.basic
{
    class Attribute
    {

        private int _position, _len;
        public Attribute(int position, int len)
        {
            _position = position;
            _len = len;
        }

        public int pos
        {
            get { return _position; }
        }

        public int len
        {
            get { return _len; }
        }


    }

}
