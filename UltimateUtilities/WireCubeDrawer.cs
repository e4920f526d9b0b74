using System.Collections.Generic;
using UnityEngine;

namespace UltimateUtilities
{
	/// <summary>
	/// Cube corners sit at plus or minus Size on each axis, so the edge length is twice Size; Size
	/// 0.5 gives a unit cube.
	/// </summary>
	public class WireCubeDrawer
	{
		protected LineDrawer lineDrawer;

		protected List<Vector3> points;

		protected float _size;
		/// <summary>
		/// Public and writable on its own, so the Position and Rotation getters need not match what
		/// is drawn.
		/// </summary>
		public Matrix4x4 matrix;
		protected Vector3 _position;
		protected Quaternion _rotation;

        public static void DebugDrawWireCube(Vector3 position, float size, Color color)
        {
        }

		protected void UpdateCube()
		{
			Vector3 v0 = new Vector3(_size, _size, _size);
			Vector3 v1 = new Vector3(-_size, _size, _size);
			Vector3 v2 = new Vector3(-_size, -_size, _size);
			Vector3 v3 = new Vector3(_size, -_size, _size);

			Vector3 v4 = new Vector3(_size,  _size, -_size);
			Vector3 v5 = new Vector3(-_size, _size, -_size);
			Vector3 v6 = new Vector3(-_size, -_size, -_size);
			Vector3 v7 = new Vector3(_size, -_size, -_size);

			// The twelve edges are stored as 24 points, two per line segment, in the Lines list.
			points[0] = v0;points[1] = v1;
			points[2] = v1;points[3] = v2;
			points[4] = v2;points[5] = v3;
			points[6] = v3;points[7] = v0;

			points[8] = v0;points[9] = v4;
			points[10] = v1;points[11] = v5;
			points[12] = v2;points[13] = v6;
			points[14] = v3;points[15] = v7;

			points[16] = v4;points[17] = v5;
			points[18] = v5;points[19] = v6;
			points[20] = v6;points[21] = v7;
			points[22] = v7;points[23] = v4;

			lineDrawer.Update();
		}

		public float Size
		{
			get
			{
				return _size;
			}
			set
			{
				// A size of 0 never runs UpdateCube from the constructor, but the points are
				// already all zero then.
				if(_size != value)
				{
					_size = value;
					UpdateCube();
				}
			}
		}

		// set matrix to represent passed position and rotation
		// handy if set position and rotation with no matrix recalc was called
		// to call this after the position and rotation have been set, so the
		// transformation matrix represents the local to world space conversion
		public void RecalculateMatrixFromPositionRotation()
		{
			// Scale is always one because the size is built into the points themselves.
			matrix = Matrix4x4.TRS(_position, _rotation, Vector3.one);
		}

		public Vector3 Position
		{
			get
			{
				return _position;
			}
			set
			{
				if(_position != value)
				{
					_position = value;
					// automatically sets matrix
					RecalculateMatrixFromPositionRotation();
				}
			}
		}

		// useful for GUI control handles
		// need to be able to set position, recalculate the matrix, and then
		// draw all in one frame
		public void SetPositionNoMatrixRecalc(Vector3 position)
		{
			_position = position;
		}

		public Quaternion Rotation
		{
			get
			{
				return _rotation;
			}

			set
			{
				if(_rotation != value)
				{
					_rotation = value;
					// automatically sets matrix
					RecalculateMatrixFromPositionRotation();
				}
			}
		}

		// useful for GUI control handles
		// need to be able to set position, recalculate the matrix, and then
		// draw all in one frame
		public void SetRotationNoMatrixRecalc(Quaternion rotation)
		{
			_rotation = rotation;
		}

		public bool needsDraw = true;

		public WireCubeDrawer(float sideSize, Material m)
		{
			matrix = Matrix4x4.identity;
			_position = Vector3.zero;
			_rotation = Quaternion.identity;

			points = new List<Vector3>();
			// UpdateCube writes by index, so all 24 entries must exist first.
			for(int i=0; i<24; ++i)
			{
				points.Add(Vector3.zero);
			}

			lineDrawer = new LineDrawer(LineDrawer.LineType.Lines, points, m);

			// This must come after lineDrawer is created, because UpdateCube calls it.
			Size = sideSize;
		}
		public void SetMaterial(Material m)
		{
			if(lineDrawer != null)
			{
				lineDrawer.material = m;
			}
		}

		public void Draw(int layer = 0)
		{
			if(needsDraw)
			{
                // The matrix is read only here, so changes to it show on the next Draw.
                lineDrawer.drawMatrix = matrix;
                lineDrawer.Draw(layer);
            }
		}

		public void Destroy()
		{
			if(lineDrawer != null)
			{
				lineDrawer.Destroy();
			}
		}
	}
}
