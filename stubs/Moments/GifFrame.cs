// Stand-in for Moments' GifFrame (one frame of pixels, bottom row first as the engine reads them).
using UnityEngine;

namespace Moments.Encoder
{
    public class GifFrame
    {
        public int Width;
        public int Height;
        public Color32[] Data;
    }
}
