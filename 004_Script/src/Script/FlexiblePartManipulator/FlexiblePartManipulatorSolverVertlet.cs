/*
 * Advances a manipulator's masses by one time step. Each step applies the constraints, computes
 * forces from targets, springs and torque springs, then applies the constraints again. It then
 * updates each mass's velocity from its force and mass value, damps it, and moves the mass, saving
 * the old position in Last. Optional sphere collisions against the physics scene and mass-to-mass
 * separation run after that, and both read and write the Collide flag.
 */
using System.Collections.Generic;
using Studio.Connectivity;
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
	public class FlexiblePartManipulatorSolverVertlet : IFlexiblePartManipulatorSolver
	{
		public float DoIntegration(IFlexiblePartManipulator manipulator, float dt)
		{
			// Applying Constraints 1st
			DoConstraints(manipulator);
			
			// Calculate all forces
			DoCalculateForces(manipulator);
			
			// Applying Constraints 2nd
			DoConstraints(manipulator);

			// Update Mass Position
			for (int i = 0; i < manipulator.Masses.Count; i++)
			{
				// Velocity is updated before position, so the new velocity moves the mass in the
				// same step. With AirDrag 0.05, each step keeps 95% of the velocity, about 0.18 of
				// it after 34 steps.
				manipulator.Masses[i].Vel += manipulator.Masses[i].Force / manipulator.Masses[i].MassValue * dt;
				manipulator.Masses[i].Vel *= (1f - manipulator.AirDrag);
				
				// Last must hold the position before the move, because collision handling sweeps
				// from Last and falls back to it.
				manipulator.Masses[i].Last = manipulator.Masses[i].Pos;
				manipulator.Masses[i].Pos  += manipulator.Masses[i].Vel * dt;
			}

			if (manipulator.DoCollide) { DoCollisions(manipulator, dt); }

			if (manipulator.SelfCollide) { SelfCollide(manipulator); }
			
			return dt;
		}

		private void DoCalculateForces(IFlexiblePartManipulator manipulator)
		{
			// Clear force
			for (int i = 0; i < manipulator.Masses.Count; i++)
			{
				// A mass with an active target is pulled toward it by a force capped at 0.2 ×
				// LinkLength, which is 2.75 for a 13.75 link.
				if (manipulator.Masses[i].IsActiveTargetPos)
				{
					var dir = manipulator.Masses[i].TargetPos - manipulator.Masses[i].Pos;
					if (dir.magnitude > (manipulator.LinkLength * 0.2f))
						dir = dir.normalized * manipulator.LinkLength * 0.2f;
					manipulator.Masses[i].Force = dir;
				}
				else
				{
					manipulator.Masses[i].Force = Vector3.zero;
				}
			}

			// Update Head and Tail force
			if (manipulator.Masses[0].IsActiveTargetPos)
			{
				// The end masses get a looser cap of 0.4 × LinkLength (5.5 for a 13.75 link),
				// replacing the value set in the loop above.
				var dir = manipulator.Masses[0].TargetPos - manipulator.Masses[0].Pos;
				if (dir.magnitude > (manipulator.LinkLength * 0.4f))
					dir = dir.normalized * manipulator.LinkLength * 0.4f;
				manipulator.Masses[0].Force = dir;
			}

			if (manipulator.Masses[^1].IsActiveTargetPos)
			{
				var dir = manipulator.Masses[^1].TargetPos - manipulator.Masses[^1].Pos;
				if (dir.magnitude > (manipulator.LinkLength * 0.4f))
					dir = dir.normalized * manipulator.LinkLength * 0.4f;
				manipulator.Masses[^1].Force = dir;
			}
			
			// Calculate spring force, *Spring needs to be sorted
			for (int i = 0; i < manipulator.Springs.Count; i++)
			{
				// Target forces are set above before any spring or torque spring is evaluated.
				manipulator.Springs[i].DoCalculateSpringForce(manipulator);
			}
			
			// Calculate torque spring force
			for (int i = 0; i < manipulator.TorqueSprings.Count; i++)
			{
				manipulator.TorqueSprings[i].DoCalculateTorqueSpringForce(manipulator);
			}
		}

		private void DoConstraints(IFlexiblePartManipulator manipulator)
		{
			// Apply constraints multiple times
			for (int i = 0; i < manipulator.Iterations; i++)
			{
				// Each pass applies every constraint in list order; repeating this Iterations
				// times (4 by default) lets constraints that disturb each other settle.
				for (int j = 0; j < manipulator.Constraints.Count; j++)
				{
					manipulator.Constraints[j].Apply(manipulator);
				}
			}

			// THIS CODE IS EXCLUSIVE FOR FlexibleBrick ONLY
			if (manipulator.FlexiblePart.Model.ControlPointConnForFlexiblePart != null)
			{
				for (int j = 0; j < manipulator.FlexiblePart.Model.ControlPointPositionForFlexiblePart.Count; j++)
				{
					// The last ControlPointPositionForFlexiblePart.Count entries of the
					// connectivity list pair with masses j + 1, so there must be at least that
					// count plus two masses to cover the j and j + 2 neighbours.
					var index = manipulator.FlexiblePart.Model.ControlPointConnForFlexiblePart.Count - manipulator.FlexiblePart.Model.ControlPointPositionForFlexiblePart.Count;
					IConnectivity connectedBrick = FlexibleBrickManager.Instance.ActiveFlexibleBrick.Model.ControlPointConnForFlexiblePart[j + index];
					HashSet<IConnectivity> connectionMap = null;
					if (GlobalConnectivityManager.Instance.connectionMap.TryGetValue(connectedBrick, out connectionMap))
					{
						// Only affects a middle mass whose control point has at least one
						// connection in the global map, whose own and neighbouring masses have no
						// active target, and whose force magnitude is below 100.
						if (connectionMap.Count != 0
						    && manipulator.Masses[j + 1].IsActiveTargetPos == false
						    && manipulator.Masses[j].IsActiveTargetPos == false
						    && manipulator.Masses[j + 2].IsActiveTargetPos == false
						    && manipulator.Masses[j + 1].Force.magnitude < 100f)
						{
							manipulator.Masses[j + 1].Force.Set(0,0,0);
							manipulator.Masses[j + 1].Vel.Set(0,0,0);
						}
					}
				}
			}
		}

		private void DoCollisions(IFlexiblePartManipulator manipulator, float dt)
		{
			Transform transform = manipulator.FlexiblePartTransform.transform;
			// Mass positions are local to the part, so they are turned into world space with the
			// part's position and rotation; scale is left out.
			var tMatrix = Matrix4x4.TRS (transform.position, transform.rotation, Vector3.one);
			
			// Resolve collisions
			for (int i = 0; i < manipulator.Masses.Count; i++) {
				manipulator.Masses [i].Collide = false;

				// Masses that overlap nothing at their new position stay as they are, with Collide
				// cleared.
				if (!UnityEngine.Physics.CheckSphere (tMatrix.MultiplyPoint3x4(manipulator.Masses [i].Pos), manipulator.Radius, manipulator.CollisionLayerMask.value))
					continue;
				var p  = manipulator.Masses [i].Last;
				var d  = manipulator.Masses [i].Pos - manipulator.Masses [i].Last;
				RaycastHit hit;
				// Sweeps from the previous position along the move, reaching ten times its length;
				// if the sweep misses, the mass stays where it is with Collide false.
				if (UnityEngine.Physics.SphereCast (tMatrix.MultiplyPoint3x4(p), manipulator.Radius, tMatrix.MultiplyVector(d.normalized), out hit, d.magnitude * 10f, manipulator.CollisionLayerMask.value)) {
					Response (i, hit, manipulator, tMatrix);
					// After the bounce, the step is retried from Last with the new velocity; if
					// that still overlaps, the mass goes back to Last and is flagged as colliding.
					Vector3 newP = p + manipulator.Masses[i].Vel * dt;
					if (UnityEngine.Physics.CheckSphere (tMatrix.MultiplyPoint3x4(newP), manipulator.Radius, manipulator.CollisionLayerMask.value)) {
						manipulator.Masses [i].Pos     = manipulator.Masses [i].Last;
						manipulator.Masses [i].Collide = true;
					}
					else {
						manipulator.Masses [i].Pos     = newP;
						manipulator.Masses [i].Collide = false;
					}
				}
			}
		}

		/// <summary>
		/// Adds |v·n| × Bounce along the local surface normal n. With Bounce 1 and a mass moving
		/// into the surface at speed 3, the normal component −3 gains +3 and becomes 0, while
		/// Bounce 2 would reflect it to +3.
		/// </summary>
		void Response (int i, RaycastHit hit, IFlexiblePartManipulator manipulator, Matrix4x4 tMatrix) {
			//Bounce response for hard bounce
			float speed = Mathf.Abs (Vector3.Dot(manipulator.Masses[i].Vel, tMatrix.inverse.MultiplyVector(hit.normal)));
			var facenormal = tMatrix.inverse.MultiplyVector(hit.normal) * speed;

			facenormal *= manipulator.Bounce;
			manipulator.Masses [i].Vel += facenormal;
		}

		void SelfCollide (IFlexiblePartManipulator manipulator) {
			// Two masses closer than twice Radius overlap, which is 9 for the chain.
			float dist    = manipulator.Radius * 2;
			for (int i = 0; i < manipulator.Masses.Count; i++) {
				Vector3 pos1 = manipulator.Masses [i].Pos;
				// Starts at i + 2 so direct neighbours, which the springs already space apart, are
				// never pushed apart here.
				for (int j = i+2; j < manipulator.Masses.Count; j++) {
					if (Vector3.Magnitude (manipulator.Masses [j].Pos - pos1) < dist) {
						Vector3 n;
						var dif = manipulator.Masses [j].Pos - pos1;
						n       = dif.normalized;

						// A colliding mass stays put, and the other is pushed exactly dist away,
						// with its Last matched and its velocity along n removed.
						if (manipulator.Masses [i].Collide) {
							manipulator.Masses [j].Pos  = pos1 + n * dist;
							manipulator.Masses [j].Last = pos1 + n * dist;
							manipulator.Masses [j].Vel -= Vector3.Project (manipulator.Masses [j].Vel, n);
						}
						else if (manipulator.Masses [j].Collide) {
							pos1                        = manipulator.Masses [j].Pos - n * dist;
							manipulator.Masses [i].Pos  = pos1;
							manipulator.Masses [i].Last = pos1;
							manipulator.Masses [i].Vel -= Vector3.Project (manipulator.Masses [i].Vel, n);
						}
						else {
							// When neither is colliding, both move to Radius on either side of
							// their midpoint and swap velocities. If the two coincide, n is zero
							// and both land on the midpoint.
							Vector3 midPoint = (pos1 + manipulator.Masses [j].Pos) * 0.5f;
							pos1 = midPoint + n * manipulator.Radius;
							manipulator.Masses [j].Pos  = pos1;
							manipulator.Masses [j].Last = pos1;
							// Leaving pos1 at i's new position keeps the later j checks for this i
							// in step with where i now is.
							pos1 = midPoint - n * manipulator.Radius;
							manipulator.Masses [i].Pos  = pos1;
							manipulator.Masses [i].Last = pos1;
							Vector3 velI = manipulator.Masses [i].Vel;
							Vector3 velJ = manipulator.Masses [j].Vel;
							manipulator.Masses [j].Vel  = velI;
							manipulator.Masses [i].Vel  = velJ;
						}
					}
				}
			}
		}
	}
}
