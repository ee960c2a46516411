/*
 * Base for flexible parts simulated as a row of masses joined by springs and held in place by
 * constraints. Initialize sets the collision layer, then calls the subclass hooks that find the
 * end pieces and build the masses, springs, constraints, padded position array and mesher. Each
 * LateUpdate, while IsReady is true, steps the solver several times, lets the subclass copy mass
 * positions into MassesPos, and asks the mesher to rebuild. Interp and Velocity evaluate a
 * Catmull-Rom spline through MassesPos in the part's local space.
 * LoadPhysicsForInnerStructureAsync keeps IsReady false until physics data for the inner parts has
 * loaded.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Script.Physics;
using Script.Services;
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
	[ExecuteInEditMode]
	[RequireComponent(typeof(MeshFilter))]
	[RequireComponent(typeof(MeshRenderer))]
	public abstract class FlexiblePartManipulatorBase : MonoBehaviour,
		IFlexiblePartManipulator
	{

		#region Fields

		[SerializeField]
		public bool DisplayDebug = true;

		[SerializeField]
		protected int _drawSteps = 20;
		
		protected Transform _headPartTransform;
		protected Transform _tailPartTransform;
		
		protected IFlexiblePartManipulatorSolver _flexiblePartManipulatorSolver = new FlexiblePartManipulatorSolverVertlet();

		#endregion

		/// <summary>
		/// Ordered from head (index 0) to tail (last entry); HeadMass, TailMass and the solver's
		/// spring and self-collision pairs rely on this order.
		/// </summary>
		public List<Mass> _masses = new (); //orderedMasses
		
		protected float _springConstant = 1.0f;
		protected float _springMaxStretchingDistance = 5.0f;
		protected float _torqueSpringConstant1 = 1.0f;
		protected float _torqueSpringConstant2 = 1.0f;
		protected float _torqueSpringMax = 5.0f;

		/// <summary>
		/// Fixed solver step; LateUpdate raises it to at least 0.001 so the RopeUpdate loop always
		/// ends.
		/// </summary>
		protected float _timeStep  = 0.01f; //small

		/// <summary>
		/// _fudge and _timeScale together scale real frame time into simulated time, 20× by
		/// default.
		/// </summary>
		protected float _fudge     = 2.0f;
		protected float _timeScale = 10.0f;
		protected float _mass      = 0.01f;

		protected Vector3 _gravity = new (0f, 0f, 0f);
		
		protected Vector3 _headPositionOffset = Vector3.zero;
		protected Vector3 _tailPositionOffset = Vector3.zero;
		
		/// <summary>
		/// Holds the mass positions plus one padding slot at each end; UpdateMassesPosition fills
		/// it for Interp and Velocity.
		/// </summary>
		protected Vector3[] _massesPos;
		
		protected IFlexiblePartManipulatorMesher _flexiblePartManipulatorMesher;
		
		#region Properties
		
		public LDrawPart FlexiblePart { get; set; }
		public Transform FlexiblePartTransform { get; set; }
		public ILoadedFileService LoadedFileService { get; set; }
		
		public LDrawPart HeadPart { get; protected set; }
		public LDrawPart TailPart { get; protected set; }
		
		/// <summary>
		/// Reverses the mass placement in ConfigureManipulator: subtracting the rotated offset
		/// gives the head piece's own position.
		/// </summary>
		public Vector3 HeadPosition => HeadMass.Pos - _headPartTransform.localRotation * _headPositionOffset;

		public Vector3 TailPosition => TailMass.Pos - _tailPartTransform.localRotation * _tailPositionOffset;

		public Transform HeadTransform => _headPartTransform;

		public Transform TailTransform => _tailPartTransform;

		public Mass HeadMass => _masses[0];

		public Mass TailMass => _masses[^1];
		
		public List<Mass> Masses => this._masses;

		public Vector3[] MassesPos => this._massesPos;
		
		public List<Transform> LinkTransformList { get; } = new ();
		
		public float TotalLength { get; protected set; }
		
		public float LinkLength { get; protected set; } = 10f;
		
		/// <summary>
		/// LateUpdate does nothing while this is false.
		/// </summary>
		protected bool IsReady {  get; set; } = true;

		public List<Spring> Springs { get; } = new ();

		public List<TorqueSpring> TorqueSprings { get; } = new ();
		
		public List<IConstraint> Constraints { get; } = new ();
		
		public int Iterations { get; protected set; } = 4;
		
		public bool DoCollide { get; protected set; } = true;
		
		public bool SelfCollide { get; protected set; } = true;
		
		public float AirDrag { get; protected set; } = 0.05f;
		
		public float Bounce { get; set; } = 1.0f;
		
		public float Radius { get; protected set; } = 0.1f;

		public Vector3 RopeUp { get; protected set; } = Vector3.up;
		public LayerMask CollisionLayerMask { get; protected set; }

		#endregion
		/// <summary>
		/// Must run before the first LateUpdate, because the subclass's ConfigureManipulator
		/// creates the masses and the mesher that LateUpdate uses, and it needs the end transforms
		/// found just before it.
		/// </summary>
		public void Initialize()
		{
			CollisionLayerMask = 1 << LayerMask.NameToLayer("Default");
			FindAndSetHeadAndTailPart();
			ConfigureManipulator();
		}

		protected virtual void FindAndSetHeadAndTailPart()
		{
		}

		protected virtual void ConfigureManipulator()
		{
		}

		protected void LateUpdate()
		{
			if (!IsReady)
			{
				return;
			}

			if (_timeStep <= 0.001f) { _timeStep = 0.001f; }
			RopeUpdate(_timeStep);

			// Positions are copied after the physics step so the mesher reads this frame's result.
			UpdateMassesPosition();

			_flexiblePartManipulatorMesher.BuildMesh();
		}

		/// <summary>
		/// Update steps for rope simulation
		/// </summary>
		/// <param name="timeStep"></param>
		private void RopeUpdate(float timeStep)
		{
			// Simulated time is deltaTime × _fudge × _timeScale, used up in whole steps of
			// timeStep, so the last step can overshoot; at 60 fps this is 0.0167 × 20 ≈ 0.33, or
			// 34 steps of 0.01.
			float dt = Time.deltaTime * _fudge;
			//Timescale
			dt *= _timeScale;

			//Physics loop here
			while (dt > 0)
			{
				_flexiblePartManipulatorSolver.DoIntegration(this, timeStep);
				dt -= timeStep;
			}
		}

		protected virtual void UpdateMassesPosition()
		{
		}

		public void OnDrawGizmos() { Display(); }

		protected void Display()
		{
			// There is nothing to draw until ConfigureManipulator has filled the masses and
			// positions.
			if (this._masses == null || this._masses.Count == 0 || MassesPos == null || MassesPos.Length == 0)
				return;

			if (DisplayDebug == false)
				return;

			DrawSpline(_drawSteps, 0.0f);
			Color color = Color.green;

			color.a = 0.5f;
			Gizmos.color = color;
			for (int i = 0; i < _masses.Count; i++)
			{
				// Masses the solver marked as colliding are drawn red and the rest translucent
				// green, each as a sphere of Radius placed in world space.
				if (_masses[i].Collide)
				{
					Gizmos.color = Color.red;
				}
				else
				{
					Gizmos.color = color;
				}
				Gizmos.DrawSphere(transform.position + transform.rotation * _masses[i].Pos, Radius);
			}
		}

		/// <summary>
		/// t runs from 0 to 1 over the whole chain. With 13 padded points there are 10 segments, so
		/// t = 0.35 gives segment 3 at local 0.5, between MassesPos[4] and MassesPos[5]. The clamp
		/// puts t = 1 at the end of the last segment rather than past the array.
		/// </summary>
		public Vector3 Interp(float t)
		{
			int num = MassesPos.Length - 3;
			int int1 = Mathf.Min(Mathf.FloorToInt(t * (float)num), num - 1);
			float num2 = t * (float)num - (float)int1;
			Vector3 v0 = MassesPos[int1];
			Vector3 v2 = MassesPos[int1 + 1];
			Vector3 v3 = MassesPos[int1 + 2];
			Vector3 v4 = MassesPos[int1 + 3];

			// At local 0 this yields v2 and at local 1 it yields v3, so the curve passes through
			// every real mass position.
			return 0.5f * ((-v0 + 3.0f * v2 - 3.0f * v3 + v4) * (num2 * num2 * num2)
					   + (2.0f * v0 - 5.0f * v2 + 4.0f * v3 - v4) * (num2 * num2)
					   + (-v0 + v3) * num2
					   + 2.0f * v2);
		}

		/// <summary>
		/// Returns the same segment index that Interp uses for t.
		/// </summary>
		public int GetCurrentPoint(float t)
		{
			int num = MassesPos.Length - 3;
			return Mathf.Min(Mathf.FloorToInt(t * (float) num), num - 1);
		}

		/// <summary>
		/// Derivative of Interp's cubic with respect to the local segment parameter, not t, so its
		/// length is not scaled by the segment count.
		/// </summary>
		public Vector3 Velocity(float t)
		{
			int num = MassesPos.Length - 3;
			int int1 = Mathf.Min(Mathf.FloorToInt(t * (float)num), num - 1);
			float num2 = t * (float)num - (float)int1;
			Vector3 v0 = MassesPos[int1];
			Vector3 v2 = MassesPos[int1 + 1];
			Vector3 v3 = MassesPos[int1 + 2];
			Vector3 v4 = MassesPos[int1 + 3];

			return ((1.5f * (-v0 + 3.0f * v2 - 3.0f * v3 + v4) * (num2 * num2)
				   + (2.0f * v0 - 5.0f * v2 + 4.0f * v3 - v4) * num2
				   + 0.5f * v3
				   - 0.5f * v0));
		}

		/// <summary>
		/// Draws the curve as steps line pieces in alternating white and black, then a blue tangent
		/// line at t.
		/// </summary>
		private void DrawSpline(int steps, float t)
		{
			if (this._masses == null || this._masses.Count == 0 || MassesPos == null || MassesPos.Length == 0)
				return;

			Vector3 _p1 = Interp(0.0f);
			for (int i = 1; i <= steps; i++)
			{
				if (((i) & 1) == 1)
					Gizmos.color = Color.white;
				else
					Gizmos.color = Color.black;

				var p = Interp((float) i / (float) steps);
				Gizmos.DrawLine(transform.position + transform.rotation * p,
								transform.position + transform.rotation * _p1); 
				_p1 = p;
			}
			Gizmos.color = Color.blue;
			Vector3 p2 = Interp(t);
			Gizmos.DrawLine(p2, p2 + Velocity(t));
		}

		public Matrix4x4 GetDeformMat(float percent)
		{
			Matrix4x4 m = Matrix4x4.identity;

			float t = percent;
			Vector3 p   = Interp(t);
			// p + Velocity(t) − p reduces to the tangent, so the frame faces along the spline with
			// RopeUp as up.
			Quaternion q = Quaternion.LookRotation(p + Velocity(t) - p, RopeUp);

			m.SetTRS(p, q, Vector3.one);

			return m;
		}

		/// <summary>
		/// Rebuilds N and B perpendicular to T from the previous B and normalizes both, while T is
		/// stored as given; columns 0, 1 and 2 become N, B and T.
		/// </summary>
		public Matrix4x4 CalcFrame(Vector3 T, ref Vector3 N, ref Vector3 B)
		{
			Matrix4x4 m = Matrix4x4.identity;
			N = Vector3.Cross(B, T).normalized;
			B = Vector3.Cross(T, N).normalized;
			m.SetColumn(2, T);
			m.SetColumn(0, N);
			m.SetColumn(1, B);
			return m;
		}
		
		#region LoadPhysics
		protected async UniTask LoadPhysicsForInnerStructureAsync()
		{
			// Pauses the simulation until connectivity and collider physics report loaded for each
			// direct inner part, checking once per frame through UniTask.Yield.
			IsReady = false;
			foreach (LDrawStep ldrawStep in FlexiblePart.Model.Steps)
			{
				foreach (LDrawPrimitive subPrimitive in ldrawStep.SubPrimitives)
				{
					if (subPrimitive is LDrawPart innerPart)
					{
						while (!ConnectivityDatabaseService.Instance.IsPhysicsForModelLoaded(innerPart.PartName))
						{
							await UniTask.Yield();
						}
						while (!ColliderDatabaseService.Instance.IsPhysicsForModelLoaded(innerPart.PartName))
						{
							await UniTask.Yield();
						}
					}
				}
			}

			// Once all physics data is in, the model is notified of the change and LateUpdate
			// resumes.
			FlexiblePart.Model.notifyModified();
			IsReady = true;
		}

		#endregion
	}
}
