/*
 * Thin wrapper over System.Random that maps NextDouble's [0, 1) linearly onto [min, max):
 * Float(-50, 50) turns 0.25 into -25.
 */
using System;
using Microsoft.Xna.Framework;

namespace ld24
{
    public class RNG
    {
        public Random Random;

        public RNG()
        {
            Random = new Random();
        }

        public float Float(float min = 0, float max = 1)
        {
            return (float)(Random.NextDouble()) * (max - min) + min;
        }

        public double Double(double min = 0, double max = 1)
        {
            return Random.NextDouble() * (max - min) + min;
        }
    }
}
