namespace Script.FlexiblePartManipulator
{
	// base class, decides solver type 

	public interface IFlexiblePartManipulatorSolver
	{
		/// <summary>
		/// The manipulator is passed in, so one solver instance can serve several parts.
		/// </summary>
		float DoIntegration(IFlexiblePartManipulator manipulator, float dt);
	}
}
