namespace LorlaLor.Math
{
	/// <summary>
	/// A point or direction in 3D space.
	/// </summary>
	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 Zero { get { return new Vector3(0.0f, 0.0f, 0.0f); } }
		public static Vector3 UnitX { get { return new Vector3(1.0f, 0.0f, 0.0f); } }
		public static Vector3 UnitY { get { return new Vector3(0.0f, 1.0f, 0.0f); } }
		public static Vector3 UnitZ { get { return new Vector3(0.0f, 0.0f, 1.0f); } }

		/// <summary>
		/// Euclidean length.
		/// </summary>
		public float Length
		{
			get { return (float)System.Math.Sqrt(x * x + y * y + z * z); }
		}

		public static Vector3 operator -(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		}
	}

	/// <summary>
	/// A 4x4 matrix, row-major.
	/// </summary>
	public struct Matrix4
	{
		private float[] _values;

		public static Matrix4 Identity
		{
			get
			{
				Matrix4 m = new Matrix4();
				m._values = new float[16];
				m._values[0] = m._values[5] = m._values[10] = m._values[15] = 1.0f;
				return m;
			}
		}
	}

	/// <summary>
	/// A rotation quaternion: (x, y, z) the vector part, w the scalar part.
	/// </summary>
	public struct Quaternion
	{
		public float x;
		public float y;
		public float z;
		public float w;
	}
}
