/*
 * Plain data for the player's ship: name, equipment list, fuel, integrity and current target, with
 * starting values and no behaviour.
 */
using OpenTK;
using OpenTK.Input;
using OTK3._main;
using OTK3.basic;
using OTK3.logics;
using OTK3.math;
using OTK3.mesh;
using OTK3.move;
using System.Collections.Generic;

namespace OTK3._apps.elite
{
    class datShip
    {
        public string name = "Cobra MK3";
        public List<string> equipment = new List<string>() {
            "pulse laser",
            "escape pod"
        };
        public float fuel = 700;
        public float integrity = 1;
        public string target = "";
    }
}
