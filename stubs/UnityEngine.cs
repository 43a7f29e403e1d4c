// Stand-in for the Unity types that RimWorld uses; not Unity and not the game. Nothing is rendered.
namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3 { }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float xMax => x + width;
        public float yMax => y + height;
        public Vector2 size => new Vector2(width, height);
        public Rect ContractedBy(float margin) => new Rect(x + margin, y + margin, width - 2f * margin, height - 2f * margin);
    }

    public enum TextAnchor { MiddleLeft, MiddleCenter }

    public static class Mathf
    {
        public static float Max(float a, float b) => a > b ? a : b;
    }

    /// <summary>Blank texture: the stand-in draws no pixels.</summary>
    public class Texture2D { }
}
