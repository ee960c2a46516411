namespace Script.FlexiblePartManipulator
{

// base class, builds the mesh

	public interface IFlexiblePartManipulatorMesher
	{
		/// <summary>
		/// Takes no input, so the mesh comes from the implementer's own state.
		/// </summary>
		void BuildMesh();
	}
}
