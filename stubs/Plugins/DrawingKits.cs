// Stand-in for the two drawing plug-ins, each namespace holding only its ShapesManager: IndieStudio "Paint Shapes"
// (coloring) and DRKR "Drawing and Coloring" (free drawing). Painting with a finger is not rebuilt: each canvas is
// a blank white picture of a fixed size (1024 x 768), the same sprite every time it is asked for.
using System;
using System.Collections;
using UnityEngine;

namespace IndieStudio.PaintShapes.Game
{
    public class ShapesManager : MonoBehaviour
    {
        private Sprite canvas;

        /// <summary>The picture on the coloring canvas.</summary>
        public Sprite ReturnShapeSprite() => canvas ?? (canvas = DRKR.DrawingAndColoring.Logic.BlankCanvas.Create("Coloring"));
    }
}

namespace DRKR.DrawingAndColoring.Logic
{
    public class ShapesManager : MonoBehaviour
    {
        private Sprite canvas;

        /// <summary>Reads the drawing canvas at the end of the frame and hands its picture to the callback.</summary>
        public IEnumerator ReturnShapeSprite(Action<Sprite> callback)
        {
            yield return new WaitForEndOfFrame();
            if (canvas == null) canvas = BlankCanvas.Create("Drawing");
            callback?.Invoke(canvas);
        }
    }

    internal static class BlankCanvas
    {
        internal const int Width = 1024, Height = 768;

        internal static Sprite Create(string name)
        {
            var texture = new Texture2D(Width, Height) { name = name };
            Array.Fill(texture.pixels, (byte)255);
            return Sprite.Create(texture, new Rect(0, 0, Width, Height), new Vector2(0.5f, 0.5f), 100f);
        }
    }
}
