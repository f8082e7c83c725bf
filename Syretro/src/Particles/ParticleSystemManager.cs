using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Syretro.Particles
{
    /// <summary>
    /// Particle systems, one per colour, each drawn as one mesh: every particle is a square in the
    /// XY plane facing +Z, painted with a round glow of its colour, that shrinks as it ages.
    /// </summary>
    public class ParticleSystemManager
    {
        private readonly Dictionary<Color, ParticleSystem> _particleSystems = new Dictionary<Color, ParticleSystem>();
        private readonly Random _random = new Random();

        /// <summary>
        /// The model of a new system of at most maxCount particles of the colour, lit by its own
        /// white ambient light.
        /// </summary>
        public Model3D CreateParticleSystem(int maxCount, Color color)
        {
            var particleSystem = new ParticleSystem(maxCount, color);
            _particleSystems[color] = particleSystem;
            return particleSystem.Model;
        }

        /// <summary>
        /// Ages and moves every particle by the elapsed seconds and redraws the systems.
        /// </summary>
        public void Update(float elapsed)
        {
            foreach (var particleSystem in _particleSystems.Values)
                particleSystem.Update(elapsed);
        }

        /// <summary>
        /// Adds a particle to the system of the colour, unless it is full: it moves in a random
        /// direction of the XY plane at 0.25 to 1.25 times speed units a second, starts size
        /// units wide and lives life seconds.
        /// </summary>
        public void SpawnParticle(Point3D position, double speed, Color color, double size, double life)
        {
            ParticleSystem particleSystem;
            if (!_particleSystems.TryGetValue(color, out particleSystem))
                return;

            var direction = new Vector3D(1 - 2 * _random.NextDouble(), 1 - 2 * _random.NextDouble(), 0);
            direction.Normalize();

            particleSystem.Add(new Particle
            {
                Position = position,
                Velocity = direction * speed * (_random.NextDouble() + 0.25),
                StartLife = life,
                Life = life,
                Decay = 1,
                StartSize = size,
                Size = size
            });
        }

        private class ParticleSystem
        {
            private readonly List<Particle> _particles = new List<Particle>();
            private readonly int _maxCount;
            private readonly MeshGeometry3D _mesh = new MeshGeometry3D();

            public ParticleSystem(int maxCount, Color color)
            {
                _maxCount = maxCount;

                var glow = new RadialGradientBrush(color, Color.FromArgb(0, color.R, color.G, color.B));
                glow.Freeze();

                var group = new Model3DGroup();
                group.Children.Add(new AmbientLight(Colors.White));
                group.Children.Add(new GeometryModel3D(_mesh, new DiffuseMaterial(glow)));
                Model = group;
            }

            public Model3D Model { get; private set; }

            public void Add(Particle particle)
            {
                if (_particles.Count < _maxCount)
                    _particles.Add(particle);
            }

            public void Update(float elapsed)
            {
                var positions = new Point3DCollection(_particles.Count * 4);
                var textureCoordinates = new PointCollection(_particles.Count * 4);
                var triangleIndices = new Int32Collection(_particles.Count * 6);

                for (var i = _particles.Count - 1; i >= 0; i--)
                {
                    var particle = _particles[i];
                    particle.Life -= particle.Decay * elapsed;
                    if (particle.Life <= 0)
                    {
                        _particles.RemoveAt(i);
                        continue;
                    }

                    particle.Position += particle.Velocity * elapsed;
                    particle.Size = particle.StartSize * particle.Life / particle.StartLife;

                    var half = particle.Size / 2;
                    var first = positions.Count;
                    positions.Add(new Point3D(particle.Position.X - half, particle.Position.Y - half, particle.Position.Z));
                    positions.Add(new Point3D(particle.Position.X + half, particle.Position.Y - half, particle.Position.Z));
                    positions.Add(new Point3D(particle.Position.X + half, particle.Position.Y + half, particle.Position.Z));
                    positions.Add(new Point3D(particle.Position.X - half, particle.Position.Y + half, particle.Position.Z));
                    textureCoordinates.Add(new Point(0, 1));
                    textureCoordinates.Add(new Point(1, 1));
                    textureCoordinates.Add(new Point(1, 0));
                    textureCoordinates.Add(new Point(0, 0));
                    foreach (var corner in new[] { 0, 1, 2, 0, 2, 3 })
                        triangleIndices.Add(first + corner);
                }

                _mesh.Positions = positions;
                _mesh.TextureCoordinates = textureCoordinates;
                _mesh.TriangleIndices = triangleIndices;
            }
        }
    }
}
