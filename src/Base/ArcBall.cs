using System.Drawing;

namespace LorlaLor.Drawing.RenderSystem
{
	public class Vector3f
	{
		public float x;
		public float y;
		public float z;

		public Vector3f(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}
	}

	/// <summary>
	/// A quaternion: (x, y, z) the vector part, w the scalar part. The all-zero one is no rotation.
	/// </summary>
	public class Quat4f
	{
		public float x;
		public float y;
		public float z;
		public float w;
	}

	/// <summary>
	/// A 4x4 transform: a rotation times a uniform scale, and a translation.
	/// </summary>
	public class Matrix4f
	{
		/// <summary>
		/// Row-major: _m[row, column].
		/// </summary>
		private float[,] _m = new float[4, 4];

		public void SetIdentity()
		{
			for (int row = 0; row < 4; row++)
				for (int col = 0; col < 4; col++)
					_m[row, col] = row == col ? 1.0f : 0.0f;
		}

		/// <summary>
		/// Sets the translation.
		/// </summary>
		public Vector3f Pan
		{
			set
			{
				_m[0, 3] = value.x;
				_m[1, 3] = value.y;
				_m[2, 3] = value.z;
			}
		}

		/// <summary>
		/// Sets a uniform scale, keeping the rotation.
		/// </summary>
		public float Scale
		{
			set
			{
				float factor = value / currentScale();
				for (int row = 0; row < 3; row++)
					for (int col = 0; col < 3; col++)
						_m[row, col] *= factor;
			}
		}

		/// <summary>
		/// Sets the rotation from a quaternion, keeping the scale.
		/// </summary>
		public Quat4f Rotation
		{
			set
			{
				float scale = currentScale();
				float n = value.x * value.x + value.y * value.y + value.z * value.z + value.w * value.w;
				// The all-zero quaternion leaves s at 0, which gives the identity.
				float s = n > 0.0f ? 2.0f / n : 0.0f;
				float xs = value.x * s, ys = value.y * s, zs = value.z * s;
				float wx = value.w * xs, wy = value.w * ys, wz = value.w * zs;
				float xx = value.x * xs, xy = value.x * ys, xz = value.x * zs;
				float yy = value.y * ys, yz = value.y * zs, zz = value.z * zs;

				_m[0, 0] = (1.0f - (yy + zz)) * scale;
				_m[0, 1] = (xy - wz) * scale;
				_m[0, 2] = (xz + wy) * scale;
				_m[1, 0] = (xy + wz) * scale;
				_m[1, 1] = (1.0f - (xx + zz)) * scale;
				_m[1, 2] = (yz - wx) * scale;
				_m[2, 0] = (xz - wy) * scale;
				_m[2, 1] = (yz + wx) * scale;
				_m[2, 2] = (1.0f - (xx + yy)) * scale;
			}
		}

		/// <summary>
		/// Copies another matrix into this one.
		/// </summary>
		public Matrix4f Value
		{
			set { System.Array.Copy(value._m, _m, 16); }
		}

		/// <summary>
		/// Writes the 16 values column-major, as glMultMatrixf takes them.
		/// </summary>
		public void GetColumnMajor(float[] dest)
		{
			for (int row = 0; row < 4; row++)
				for (int col = 0; col < 4; col++)
					dest[col * 4 + row] = _m[row, col];
		}

		/// <summary>
		/// Sets this to a × b; this may be a or b.
		/// </summary>
		public void MatrixMultiply(Matrix4f a, Matrix4f b)
		{
			float[,] product = new float[4, 4];
			for (int row = 0; row < 4; row++)
				for (int col = 0; col < 4; col++)
					for (int k = 0; k < 4; k++)
						product[row, col] += a._m[row, k] * b._m[k, col];
			_m = product;
		}

		/// <summary>
		/// The uniform scale of the rotation part: the root mean square of its columns' lengths.
		/// </summary>
		private float currentScale()
		{
			float sum = 0.0f;
			for (int row = 0; row < 3; row++)
				for (int col = 0; col < 3; col++)
					sum += _m[row, col] * _m[row, col];
			return (float)System.Math.Sqrt(sum / 3.0f);
		}
	}

	/// <summary>
	/// Maps window points onto a unit sphere over the window and gives the rotation between a
	/// clicked point and a dragged one.
	/// </summary>
	public class arcball
	{
		private const float Epsilon = 1.0e-5f;

		private float _adjustWidth;
		private float _adjustHeight;
		private Vector3f _start = new Vector3f(0.0f, 0.0f, 0.0f);

		public arcball(float width, float height)
		{
			setBounds(width, height);
		}

		/// <summary>
		/// Sets the window size, so that its points scale to [-1, 1].
		/// </summary>
		public void setBounds(float width, float height)
		{
			_adjustWidth = 1.0f / ((width - 1.0f) * 0.5f);
			_adjustHeight = 1.0f / ((height - 1.0f) * 0.5f);
		}

		public void click(Point point)
		{
			_start = mapToSphere(point);
		}

		/// <summary>
		/// Writes the rotation from the clicked point to this one: the axis is their cross
		/// product and w their dot product; all zero when they are the same point.
		/// </summary>
		public void drag(Point point, Quat4f rotation)
		{
			Vector3f end = mapToSphere(point);
			float cx = _start.y * end.z - _start.z * end.y;
			float cy = _start.z * end.x - _start.x * end.z;
			float cz = _start.x * end.y - _start.y * end.x;
			if (System.Math.Sqrt(cx * cx + cy * cy + cz * cz) > Epsilon)
			{
				rotation.x = cx;
				rotation.y = cy;
				rotation.z = cz;
				rotation.w = _start.x * end.x + _start.y * end.y + _start.z * end.z;
			}
			else
			{
				rotation.x = rotation.y = rotation.z = rotation.w = 0.0f;
			}
		}

		/// <summary>
		/// A point inside the window's circle goes onto the sphere, one outside to its rim.
		/// </summary>
		private Vector3f mapToSphere(Point point)
		{
			float x = point.X * _adjustWidth - 1.0f;
			// Window Y grows downward, sphere Y upward.
			float y = 1.0f - point.Y * _adjustHeight;
			float length = x * x + y * y;
			if (length > 1.0f)
			{
				float norm = (float)(1.0 / System.Math.Sqrt(length));
				return new Vector3f(x * norm, y * norm, 0.0f);
			}
			return new Vector3f(x, y, (float)System.Math.Sqrt(1.0f - length));
		}
	}
}
