/*
 * Declares the option enums for a particle system, plus a delegate type for callbacks that receive
 * one PlaygroundEventParticle. Every enum starts at zero and counts up with no gaps, so a
 * default-initialized field holds its first member.
 */
namespace ParticlePlayground
{
	/// <summary>
	/// Delegate instances of this type can be combined into one multicast invocation list.
	/// </summary>
	public delegate void OnPlaygroundParticle(PlaygroundEventParticle particle);

	public enum BRUSHDETAILC
	{
		Perfect = 0,
		High,
		Medium,
		Low,
	}

	public enum COLLISIONTYPEC
	{
		Physics3D = 0,
		Physics2D,
	}

	public enum COLORMETHOD
	{
		Lifetime = 0,
		ParticleArray,
	}

	public enum COLORSOURCEC
	{
		Source = 0,
		LifetimeColor,
		LifetimeColors,
	}

	public enum EVENTBROADCASTC
	{
		Target = 0,
		EventListeners,
		Both,
	}

	public enum EVENTINHERITANCEC
	{
		User = 0,
		Particle,
		Source,
	}

	public enum EVENTTYPEC
	{
		Birth = 0,
		Death,
		Collision,
		Time,
	}

	/// <summary>
	/// Matches TRANSITIONTYPEC with Inherit prepended at 0, so each shared member is one higher
	/// here: EaseOut is 3 versus 2.
	/// </summary>
	public enum INDIVIDUALTRANSITIONTYPEC
	{
		Inherit = 0,
		Linear,
		EaseIn,
		EaseOut,
	}

	public enum LERPTYPEC
	{
		PositionColor = 0,
		Position,
		Color,
	}

	public enum MANIPULATORPROPERTYTRANSITIONC
	{
		None = 0,
		Lerp,
		Linear,
	}

	/// <summary>
	/// Eighteen members numbered 0 to 17; inserting one mid-list shifts every later value.
	/// </summary>
	public enum MANIPULATORPROPERTYTYPEC
	{
		None = 0,
		Color,
		Velocity,
		AdditiveVelocity,
		Size,
		Target,
		Death,
		Attractor,
		Gravitational,
		Repellent,
		LifetimeColor,
		Vortex,
		MeshTarget,
		SkinnedMeshTarget,
		Turbulence,
		StateTarget,
		SplineTarget,
		Math,
	}

	public enum MANIPULATORSHAPEC
	{
		Sphere = 0,
		Box,
	}

	public enum MANIPULATORTYPEC
	{
		None = 0,
		Attractor,
		AttractorGravitational,
		Repellent,
		Property,
		Combined,
		Vortex,
	}

	public enum MASKSORTINGC
	{
		Linear = 0,
		Reversed,
		Scrambled,
	}

	public enum MATHMANIPULATORCLAMP
	{
		None = 0,
		ClampInValue,
		ClampOutValue,
	}

	public enum MATHMANIPULATORPROPERTY
	{
		Size = 0,
		Rotation,
		Velocity,
		Position,
	}

	public enum MATHMANIPULATORTYPE
	{
		Sin = 0,
		Cos,
		Lerp,
		Add,
		Subtract,
	}

	public enum MINMAXVECTOR3METHOD
	{
		Rectangular = 0,
		RectangularLinear,
		Spherical,
		SphericalLinear,
	}

	public enum NEARESTNEIGHBORORIGINMETHOD
	{
		SourcePoint = 0,
		Vector3,
		Transform,
	}

	public enum ONDONE
	{
		Inactivate = 0,
		Destroy,
	}

	public enum OVERFLOWMODEC
	{
		SourceTransform = 0,
		World,
		SourcePoint,
	}

	public enum PIXELMODEC
	{
		Bilinear = 0,
		Pixel32,
	}

	/// <summary>
	/// Linear is 3 here, 0 in MASKSORTINGC and 1 in TARGETSORTINGC, so convert between sorting
	/// enums by name, not by casting.
	/// </summary>
	public enum SORTINGC
	{
		Scrambled = 0,
		ScrambledLinear,
		Burst,
		Linear,
		Reversed,
		NearestNeighbor,
		NearestNeighborReversed,
		Custom,
	}

	public enum SOURCEC
	{
		State = 0,
		Transform,
		WorldObject,
		SkinnedWorldObject,
		Script,
		Paint,
		Projection,
		Spline,
	}

	public enum SPLINETARGETMETHOD
	{
		SplineTime = 0,
		ParticleTime,
	}

	public enum TARGETSORTINGC
	{
		Scrambled = 0,
		Linear,
		Reversed,
	}

	public enum TRANSITIONTYPEC
	{
		Linear = 0,
		EaseIn,
		EaseOut,
	}

	public enum TURBULENCETYPE
	{
		None = 0,
		Simplex,
		Perlin,
	}

	public enum ThreadMethod
	{
		NoThreads = 0,
		OnePerSystem,
		OneForAll,
		Automatic,
	}

	public enum ThreadMethodComponent
	{
		InsideParticleCalculation = 0,
		OnePerSystem,
		OneForAll,
	}

	/// <summary>
	/// Inherit takes 0 here, so OnePerSystem is 2 rather than 1 as in the other two thread enums.
	/// </summary>
	public enum ThreadMethodLocal
	{
		Inherit = 0,
		NoThreads,
		OnePerSystem,
		OneForAll,
	}

	public enum TrackingMethod
	{
		ManipulatorId = 0,
		ParticleId,
	}

	public enum VALUEMETHOD
	{
		Constant = 0,
		RandomBetweenTwoValues,
	}

	public enum VELOCITYBENDINGTYPEC
	{
		SourcePosition = 0,
		ParticleDeltaPosition,
	}
}
