/*
 * Plain bullet data, a position and a life value, kept in BasicShooter's bullets component list.
 */
using OpenTK;
using OTK3.move;
using OTK3.sdf;

namespace OTK3._apps.action_2023
{
    class Bullet
    {
        public Vector3 pos;
        public float life;

        public Bullet(Vector3 pos, float life)
        {
            this.pos = pos;
            this.life = life;
        }
    }
}
