/*
 * Shared random helpers that give uniform floats in a range and unit vectors at random angles.
 */
using System;
using Microsoft.Xna.Framework;

namespace SharedClasses
{
    public static class RandomMath
    {
        /// <summary>
        /// One shared generator; assigning a seeded Random through the property makes the results
        /// repeatable.
        /// </summary>
        private static Random random = new Random();

        public static Random Random
        {
            get { return RandomMath.random; }
            set { RandomMath.random = value; }
        }

        public static float RandomBetween(float minimum, float maximum)
        {
            // NextDouble lies in [0, 1), so the result lies in [minimum, maximum).
            return minimum + (float)random.NextDouble() * (maximum - minimum);
        }

        public static Vector2 RandomDirection()
        {
            float radian = RandomMath.RandomBetween(0f, MathHelper.TwoPi);
            return new Vector2((float)Math.Cos(radian), (float)Math.Sin(radian));
        }

        public static Vector2 RandomDirection(float minimumAngle, float maximumAngle)
        {
            // Angles are in degrees; subtracting a quarter turn maps 0 to (0, -1), which is up
            // where y grows downward.
            float radian = RandomMath.RandomBetween(MathHelper.ToRadians(minimumAngle), MathHelper.ToRadians(maximumAngle)) - MathHelper.PiOver2;
            return new Vector2((float)Math.Cos(radian), (float)Math.Sin(radian));
        }
    }
}
