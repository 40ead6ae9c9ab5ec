/*
 * Turns a two-finger pinch into a zoom factor and a camera pan; the pan uses the factor to keep
 * the world point under the pinch midpoint fixed while adding the midpoint's own movement.
 */
using Microsoft.Xna.Framework;
using FloodedRenderEngine.SceneItems;

namespace SharedClasses
{
    public static class PinchZoom
    {
        #region Scale: Funktion zum berechnen des Pinch-Zooms für ein Pinch-Gesture

        public static float GetScaleFactor(Vector2 position1, Vector2 position2, Vector2 delta1, Vector2 delta2, float multiplier)
        {
            Vector2 diff1 = position1 - delta1 * multiplier;
            Vector2 diff2 = position2 - delta2 * multiplier;
            float scale = Vector2.Distance(position1, position2);
            // E.g. fingers at (0,0),(10,0) with deltas (-1,0),(1,0) and multiplier 1 were 8 apart
            // before, so 10/8 = 1.25; spreading the fingers gives a factor above 1.
            float diffdist = Vector2.Distance(diff1, diff2);
            // A zero distance gives 1 (no zoom) and avoids division by zero.
            if (diffdist == 0 || scale == 0)
                return 1;
            return scale / diffdist;
        }

        public static Vector2 GetTranslationDelta(Vector2 position1, Vector2 position2, Vector2 delta1, Vector2 delta2, Vector2 cameraPos, Vector2 cameraZoom, float scaleFactor, Camera camera)
        {
            Vector2 diff1 = position1 - delta1;
            Vector2 diff2 = position2 - delta2;

            Vector2 diffCenter = (diff1 + diff2) / 2.0f;
            Vector2 center = (position1 + position2) / 2.0f;

            // Midpoint shift in world units, halved; it is previous minus current, so it opposes
            // the finger motion.
            Vector2 moveDelta = (diffCenter - center) / cameraZoom * 0.5f;

            float oldX = cameraPos.X + (center.X - camera.ScreenCenter.X) / cameraZoom.X;
            float oldY = cameraPos.Y + (center.Y - camera.ScreenCenter.Y) / cameraZoom.Y;
            // Offset 100, zoom 2, factor 2: the old point is 50 and the new is 100, adding 50.
            float newX = cameraPos.X + (center.X - camera.ScreenCenter.X) / (cameraZoom.X / scaleFactor);
            float newY = cameraPos.Y + (center.Y - camera.ScreenCenter.Y) / (cameraZoom.Y / scaleFactor);

            moveDelta.X += (newX - oldX);
            moveDelta.Y += (newY - oldY);
            
            return moveDelta;
        }
        #endregion
    }
}
