// Stand-in for Unity: Vector4 (sprite borders, shader vectors).
namespace UnityEngine
{
    /// <summary>
    /// Unity's Vector4 adds one, arithmetic operators and conversions to and from Vector2 and
    /// Vector3; this stub has only zero.
    /// </summary>
    public struct Vector4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Vector4 zero => new Vector4(0f, 0f, 0f, 0f);
    }
}
