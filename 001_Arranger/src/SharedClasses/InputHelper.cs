/*
 * Hit-tests a pointer position against a box and returns true when the point lies inside it; the
 * overloads take the box either as a Rectangle or as a top-left position plus size.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework.Input;
using MexondGamesServices.MexondGamesServiceReference;

namespace SharedClasses
{
    internal struct InputHelper
    {
        public static bool ClickedOnObject(Point mousePosition, Rectangle objectRectangle)
        {
            if (objectRectangle.Contains(mousePosition.X, mousePosition.Y)) return true;
            else return false;
        }

        public static bool ClickedOnObject(Vector2 mousePosition, Rectangle objectRectangle)
        {
            // Both edges are inclusive here, unlike the Point overload's Rectangle.Contains: with
            // X 0 and Width 100, x = 100 counts as inside this test but not that one.
            if (mousePosition.X >= objectRectangle.X && mousePosition.X <= objectRectangle.X + objectRectangle.Width && mousePosition.Y >= objectRectangle.Y && mousePosition.Y <= objectRectangle.Y + objectRectangle.Height) return true;
            else return false;
        }

        /// <summary>
        /// Same inclusive test, with the box given as a position and an integer width and height.
        /// </summary>
        public static bool ClickedOnObject(Vector2 mousePosition, Vector2 objectPosition, int objectWidth, int objectHeight)
        {
            if (mousePosition.X >= objectPosition.X && mousePosition.X <= objectPosition.X + objectWidth && mousePosition.Y >= objectPosition.Y && mousePosition.Y <= objectPosition.Y + objectHeight) return true;
            else return false;
        }
    }
}
