/*
 * Every frame, in edit mode as well, moves this object to a point picked in the camera's pixel
 * space: one of nine screen anchors plus a pixel offset, at a set depth, converted to world space.
 * Nothing moves while no camera is assigned.
 */
using UnityEngine;

namespace SOLVEREN
{
	[ExecuteInEditMode]
	public class PlaceInScreenSpace : MonoBehaviour
	{
		public enum AnchorFrom
		{
			TopLeft,
			TopCenter,
			TopRight,
			CenterLeft,
			CenterCenter,
			CenterRight,
			BottomLeft,
			BottomCenter,
			BottomRight
		}

		public Camera cameraToUse;
		public AnchorFrom anchorFrom;

		/// <summary>
		/// Pixel offset from anchor point
		/// </summary>
		public Vector2 anchor;
		public float distance;

		/// <summary>
		/// Runs in LateUpdate, after every Update call, so camera movement made during Update is
		/// already reflected.
		/// </summary>
		void LateUpdate()
		{
			if(cameraToUse != null)
			{
				Vector3 p;
				p.x = 0;
				p.y = 0;
				// ScreenToWorldPoint reads z as world units in front of the camera, so distance
				// sets depth; with a 1920x1080 camera, TopRight and anchor (-10,-10) gives pixel
				// (1910,1070).
				p.z = distance;
				switch(anchorFrom)
				{
					case AnchorFrom.TopLeft:
						p.x = anchor.x;
						// Screen y grows upward from the bottom edge, so top anchors start at
						// pixelHeight and need a negative anchor.y to stay on screen.
						p.y = cameraToUse.pixelHeight + anchor.y;
						break;
					case AnchorFrom.TopCenter:
						p.x = cameraToUse.pixelWidth * .5f + anchor.x;
						p.y = cameraToUse.pixelHeight + anchor.y;
						break;
					case AnchorFrom.TopRight:
						p.x = cameraToUse.pixelWidth + anchor.x;
						p.y = cameraToUse.pixelHeight + anchor.y;
						break;
					case AnchorFrom.CenterLeft:
						p.x = anchor.x;
						p.y = cameraToUse.pixelHeight * .5f + anchor.y;
						break;
					case AnchorFrom.CenterCenter:
						p.x = cameraToUse.pixelWidth * .5f + anchor.x;
						p.y = cameraToUse.pixelHeight * .5f + anchor.y;
						break;
					case AnchorFrom.CenterRight:
						p.x = cameraToUse.pixelWidth + anchor.x;
						p.y = cameraToUse.pixelHeight * .5f + anchor.y;
						break;
					case AnchorFrom.BottomLeft:
						p.x = anchor.x;
						p.y = anchor.y;
						break;
					case AnchorFrom.BottomCenter:
						p.x = cameraToUse.pixelWidth * .5f + anchor.x;
						p.y = anchor.y;
						break;
					case AnchorFrom.BottomRight:
						p.x = cameraToUse.pixelWidth + anchor.x;
						p.y = anchor.y;
						break;
				}

				var world = cameraToUse.ScreenToWorldPoint(p);
				transform.position = world;
			}
		}
	}
}
