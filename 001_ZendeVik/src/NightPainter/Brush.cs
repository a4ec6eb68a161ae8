/*
 * Holds a painting brush's settings as settable virtual properties: colour, image, size, softness
 * and strength. Helpers replace the colour, drawing each channel at random between two colours, or
 * the size, drawn at random between two bounds. Default builds a new black brush each time it is
 * read.
 */
using UnityEngine;

namespace ZendeVik.NightPainter
{
    [System.Serializable]
    public class Brush
    {
        public virtual Color BrushColour
        {
            get;
            set;
        }

        public virtual Texture2D BrushImage
        {
            get; set;
        }

        public virtual float Size
        {
            get; set;
        }

        public virtual float Softness
        {
            get; set;
        }

        public virtual float Strength
        {
            get; set;
        }

        public static Brush Default
        {
            get
            {
                // A fresh instance is built on every read, so changes to one default brush never
                // reach the next; BrushImage stays null.
                return new Brush(0.1f, 1f, 1f, Color.black);
            }
        }

        public void RandomizeColour(Color min, Color max)
        {
            // Each channel, alpha included, is drawn on its own, so the result can be a mix never
            // present in either bound.
            BrushColour = new Color(
                Random.Range(min.r, max.r),
                Random.Range(min.g, max.g),
                Random.Range(min.b, max.b),
                Random.Range(min.a, max.a)
            );
        }

        public void RandomizeSize(float min, float max)
        {
            Size = Random.Range(min, max);
        }

        public Brush(float size, float softness, float strength, Color color)
        {
            BrushColour = color;
            Size = size;
            Softness = softness;
            Strength = strength;
        }

        /// <summary>
        /// Leaves every property at its type default: size, softness and strength 0, colour
        /// all-zero (transparent black), image null.
        /// </summary>
        public Brush()
        {

        }
    }
}
