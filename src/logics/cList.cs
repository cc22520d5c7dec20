/*
 * Contract with clear, a kill that takes a uint list, and a dump2 that returns a string.
 */
using System.Collections.Generic;

namespace OTK3.logics {
    internal interface cList {
        void clear();
        void kill(List<uint> kills);
        string dump2();
    }
}
