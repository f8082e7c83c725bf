/*
 * Holds the mutable state of one particle: position, velocity, life with its start and decay, and
 * size.
 */
using System.Windows.Media.Media3D;

namespace Syretro.Particles
{
    public class Particle
    {
        #region public fields

        public Point3D Position;
        public Vector3D Velocity;

        public double StartLife;

        public double Life;

        public double Decay;

        public double StartSize, Size;

        #endregion public fields
    }

}
