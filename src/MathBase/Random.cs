/*
 * Wraps System.Random, seeded from the low 32 bits of the current tick count, and remembers the
 * most recent int and float results, which hold int.MaxValue and positive infinity before any
 * call. The int Range excludes max, and the float Range returns min + (max - min)·u for u in [0,
 * 1).
 */
using System;

namespace MathBase
{
    public class Random
    {
        System.Random rnd;

        public Random()
        {
            this.rnd = new System.Random((int)DateTime.Now.Ticks);
        }

        int _lastInt = int.MaxValue;

        public int lastInt
        {
            get { return _lastInt; }
        }

        float _lastFloat = float.PositiveInfinity;
        public float lastFloat
        {
            get { return _lastFloat; }
        }

        public int Range(int min, int max)
        {
            this._lastInt = rnd.Next(min, max);

            return _lastInt;
        }

        public float Range(float min, float max)
        {
            this._lastFloat = min + (max - min) * (float)rnd.NextDouble();

            return _lastFloat;
        }
    }
}
