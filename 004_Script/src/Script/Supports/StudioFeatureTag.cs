/*
 * Tags four features: rotation gizmo, welcome screen, reference image and flexible brick.
 */
namespace Script.Supports
{
	public enum StudioFeatureTag
	{
		RotationGizmo,
		WelcomeScreen,
		ReferenceImage,
		FlexibleBrick,
	}
}
