/*
 * Pairs a spawn name with the System3D that places it, holding data only.
 */
using OpenTK;
using OTK3.basic;

namespace OTK3.mesh
{
    class SpawnPoint
    {
        public string name;
        public System3D sys;

        public SpawnPoint(string name, System3D sys)
        {
            this.name = name;
            this.sys = sys;
        }
    }
}
