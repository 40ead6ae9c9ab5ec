/*
 * Parses a colon-separated property string into an animation type and two parallel lists. Each
 * remaining value is stored once as an integer and once as a float scaled by 0.001, so callers can
 * read whichever form they need.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Arranger
{
    class AnimationProperty
    {
        public TextureAnimationType AnimationType;
        public List<float> PropertiesF;
        public List<int> PropertiesI;

        public AnimationProperty(string _propertyString)
        {
            string[] theProperties = _propertyString.Split(':');

            // The first field selects the animation type. For example, "2:1500:40" gives type 2,
            // floats 1.5 and 0.04, and ints 1500 and 40; a non-integer field makes Convert throw.
            AnimationType = (TextureAnimationType)Convert.ToInt16(theProperties[0]);
            
            PropertiesF = new List<float>();
            PropertiesI = new List<int>();

            for (int i = 1; i < theProperties.Length; i++)
            {
                // Add the Float property
                PropertiesF.Add(Convert.ToInt32(theProperties[i])*0.001f);

                // Add the int property
                PropertiesI.Add(Convert.ToInt32(theProperties[i]));
            }

 
        }

        /// <summary>
        /// Appends one value to both lists, keeping PropertiesF and PropertiesI the same length and
        /// index-aligned.
        /// </summary>
        public void AddPropery(Int32 _property)
        {
            // Add the Float property
            PropertiesF.Add(_property * 0.001f);

            // Add the int property
            PropertiesI.Add(_property);
        }

    }
}
