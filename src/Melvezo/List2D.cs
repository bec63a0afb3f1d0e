/*
 * Keeps a width by height grid in one flat list in row-major order, so cell (x, y) lives at index
 * y * width + x. Resizing through SetSize or the Width and Height setters discards all contents
 * and refills the list, while flips, fills and copies work in place. The indexers and ToIndex
 * share this layout, so code writing RawList directly must keep its count equal to width * height.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Melvezo
{
    [JsonConverter(typeof(List2DJsonConverter))]
    public class List2D<T>
    {
        private int width;
        private int height;
        private List<T> rawList;

        public List2D()
        {
            rawList = new List<T>();
        }

        public List2D(int capacity)
        {
            rawList = new List<T>(capacity);
        }

        public List2D(IEnumerable<T> enumerable)
        {
            // Width and height stay 0 here, so the 2D indexers and ToIndex see a zero-width grid
            // until SetSize or CopyFrom sets them.
            rawList = new List<T>(enumerable);
        }

        /// <summary>
        /// The chained constructor only reserves capacity; SetSize then adds w * h default cells,
        /// e.g. 3 by 2 gives six.
        /// </summary>
        public List2D(int w, int h) : this(w * h)
        {
            SetSize(w, h);
        }

        public List2D(PointI size) : this(size.x * size.y)
        {
            SetSize(size.x, size.y);
        }

        public List2D(List2D<T> rhs) : this(rhs.rawList)
        {
            width = rhs.width;
            height = rhs.height;
        }

        public int Width
        {
            get { return width; }
            // Changing one dimension resets every cell to default, since SetSize clears the list.
            set { SetSize(value, height); }
        }

        public int Height
        {
            get { return height; }
            set { SetSize(width, value); }
        }

        public PointI Size
        {
            get { return new PointI(width, height); }
        }

        public int Count
        {
            get { return rawList.Count; }
        }

        public List<T> RawList
        {
            get { return rawList; }
        }

        public void SetSize(int w, int h)
        {
            // Returning early keeps the current contents when the size is unchanged; any real
            // change clears and refills.
            if (width == w && height == h)
                return;

            width = w;
            height = h;

            rawList.Clear();
            for (int i = 0; i < w * h; i++)
                rawList.Add(default(T));
        }

        public void SetSize(int w, int h, Func<int, int, T> creationFunc)
        {
            if (width == w && height == h)
                return;

            width = w;
            height = h;

            rawList.Clear();
            // Cells are built row by row, so creationFunc runs in flat index order.
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    rawList.Add(creationFunc(x, y));
                }
            }
        }

        public void SetSize(PointI size)
        {
            SetSize(size.x, size.y);
        }

        public void Clear()
        {
            SetSize(0, 0);
            // Needed when the size is already 0 by 0, since SetSize then returns early and would
            // leave a list filled by the enumerable constructor.
            rawList.Clear();
        }

        public bool IsInside(PointI pos)
        {
            return (0 <= pos.x && pos.x < width) &&
                   (0 <= pos.y && pos.y < height);
        }

        public void Fill(T t)
        {
            for (int i = 0; i < rawList.Count; ++i)
                rawList[i] = t;
        }

        public void FillNew()
        {
            for (int i = 0; i < rawList.Count; ++i)
                rawList[i] = System.Activator.CreateInstance<T>();
        }

        public void FillNew<U>() where U : T, new()
        {
            for (int i = 0; i < rawList.Count; ++i)
                rawList[i] = new U();
        }

        public int ToIndex(int x, int y)
        {
            return (y * Width) + x;
        }

        public int ToIndex(PointI p)
        {
            return (p.y * Width) + p.x;
        }

        public void FlipX()
        {
            // With width 5, half is 2: columns 0 and 4, then 1 and 3 swap, and the middle column 2
            // stays.
            int half = width / 2;
            for (int y = 0; y < height; ++y)
            {
                for (int x = 0; x < half; ++x)
                {
                    int right = width - 1 - x;

                    T left = this[x, y];
                    this[x, y] = this[right, y];
                    this[right, y] = left;
                }
            }
        }

        public void FlipY()
        {
            int half = height / 2;
            for (int y = 0; y < half; ++y)
            {
                int bottom = height - 1 - y;

                for (int x = 0; x < width; ++x)
                {
                    T top = this[x, y];
                    this[x, y] = this[x, bottom];
                    this[x, bottom] = top;
                }
            }
        }

        public void ForEach2D(Action<int, int> enumerator2D)
        {
            for (int y = 0; y < Height; ++y)
            {
                for (int x = 0; x < Width; ++x)
                {
                    enumerator2D(x, y);
                }
            }
        }

        public void CopyFrom(List2D<T> rhs)
        {
            width = rhs.width;
            height = rhs.height;
            rawList.Clear();
            // AddRange copies element values, so for reference types both grids then hold the same
            // objects.
            rawList.AddRange(rhs.rawList);
        }

        public T this[int i]
        {
            get { return rawList[i]; }
            set { rawList[i] = value; }
        }

        public T this[int x, int y]
        {
            // x is not checked against width, only the flat index against the list, so use
            // IsInside to test a position first; with width 4, (1, 2) maps to index 9.
            get { return rawList[(y * width) + x]; }
            set { rawList[(y * width) + x] = value; }
        }

        public T this[PointI pos]
        {
            get { return rawList[(pos.y * width) + pos.x]; }
            set { rawList[(pos.y * width) + pos.x] = value; }
        }
    }
}
