#region Using Statements
using Microsoft.Xna.Framework;
#endregion

namespace Arranger
{
    class MathHelperPlus
    {
        /// <summary>
        /// Calculates the shortest angle from an angle to another angle
        /// </summary>
        /// <param name="desiredAngle">The desired angle</param>
        /// <param name="currentAngle">The currrent angle</param>
        /// <returns>The shortest angle difference</returns>
        public static float ShortestAngleBetween(float desiredAngle, float currentAngle)
        {
            // Positive means turning toward desiredAngle in the positive direction, e.g. desired
            // 3.0 and current -3.0 give 6.0, wrapped to about -0.28.
            return WrapAngle(desiredAngle - currentAngle);
        }

        /// <summary>
        /// Wraps Radian angle, keeping it in a -PI to PI limit (-180 to 180 degree)
        /// </summary>
        /// <param name="radians">Angle in radians to wrap</param>
        /// <returns>Wrapped angle</returns>
        private static float WrapAngle(float radians)
        {
            while (radians < -MathHelper.Pi) radians += MathHelper.TwoPi;
            while (radians > MathHelper.Pi) radians -= MathHelper.TwoPi;
            // Each loop adds or removes a full turn, so large inputs take several passes; a NaN or
            // infinite input never leaves the range and is returned unchanged.
            return radians;
        }
    }
}
