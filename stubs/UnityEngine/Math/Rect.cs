// Stand-in for UnityEngine's Rect (working: position, size and edges).
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Rect
    {
        // Fields here (properties in Unity) under Unity's serialized names, so a loader can set them.
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
        public Vector2 center => new Vector2(x + width * 0.5f, y + height * 0.5f);

        // Setting an edge keeps the opposite edge where it is, as in Unity.
        public float xMin
        {
            get => x;
            set
            {
                float oldMax = xMax;
                x = value;
                width = oldMax - x;
            }
        }

        public float yMin
        {
            get => y;
            set
            {
                float oldMax = yMax;
                y = value;
                height = oldMax - y;
            }
        }

        public float xMax
        {
            get => x + width;
            set => width = value - x;
        }

        public float yMax
        {
            get => y + height;
            set => height = value - y;
        }

        public override string ToString()
        {
            var c = CultureInfo.InvariantCulture;
            return "(x:" + x.ToString("F2", c) + ", y:" + y.ToString("F2", c) + ", width:" + width.ToString("F2", c) + ", height:" + height.ToString("F2", c) + ")";
        }
    }
}
