/*
 * Each frame, places every chain link along the manipulator's spline, then moves the end pieces to
 * the simulated head and tail positions.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
	public class ChainMesher : FlexiblePartManipulatorMesherBase
	{
		private ChainManipulator _chainManipulator;

		/// <summary>
		/// Extra rotations applied on top of the spline direction: odd links use the first and even
		/// links the second, so neighbouring links differ by 90° about X.
		/// </summary>
		private Vector3 _linkRot  = new (90, 270, -90);
		private Vector3 _linkRot1 = new (0, 270, -90);
		
		public ChainMesher(ChainManipulator chainManipulator)
		{
			_chainManipulator = chainManipulator;
		}

		public override void BuildMesh()
		{
			var quat1 = Quaternion.Euler(_linkRot);
			var quat2 = Quaternion.Euler(_linkRot1);

			// draw chain
			float last = 0f;
			Vector3 psOut = Vector3.zero;
			Vector3 ps1Out = Vector3.zero;
			List<Transform> chainLinks = _chainManipulator.LinkTransformList;
			int chainLength = chainLinks.Count;
			
			for (int i = 0; i < chainLength; i++) {
				// A missing or destroyed link is skipped without advancing last, so the next link
				// faces from the last one that was placed.
				if (!_chainManipulator.LinkTransformList[i]) continue;
				// Link i sits at spline parameter (i + 0.8) / count; with 10 links, link 0 is at
				// 0.08 and link 9 at 0.98. Each link faces from the previous link's parameter, and
				// the first faces from 0.
				float alpha = (i+0.8f) / chainLength;
				Quaternion quat = GetLinkQuat (alpha, last, out psOut, out ps1Out, _chainManipulator);
				last = alpha;
				
				if ((i & 1) == 1) 
					quat *= quat1;
				else
					quat *= quat2;

				chainLinks[i].GetComponent<DrawableElement>().LDrawPart.TransformMatrix = Matrix4x4.TRS(ps1Out, quat, Vector3.one);  
			}
			
			// Update Head & Tail position
			_chainManipulator.HeadTransform.GetComponent<DrawableElement>().LDrawPart.Position = _chainManipulator.HeadPosition;
			_chainManipulator.TailTransform.GetComponent<DrawableElement>().LDrawPart.Position = _chainManipulator.TailPosition;
		}
	}
}
