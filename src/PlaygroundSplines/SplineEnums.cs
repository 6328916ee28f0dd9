/*
 * Two enums of spline options: Bezier control-point modes and spline modes.
 */
namespace PlaygroundSplines
{
	public enum BezierControlPointMode
	{
		Aligned = 0,
		Mirrored,
		Free,
	}

	public enum SplineMode
	{
		Vector3 = 0,
		Transform,
	}
}
