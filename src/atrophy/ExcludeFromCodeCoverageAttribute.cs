using System;

namespace atrophy
{
	/// <summary>
	/// The layer's own marker for code left out of coverage. Unlike the runtime's attribute of the
	/// same name it may stand on anything, enums and fields included; inside namespace atrophy it is
	/// found before the one that a using of System.Diagnostics.CodeAnalysis brings in.
	/// </summary>
	[AttributeUsage(AttributeTargets.All, Inherited = false)]
	public sealed class ExcludeFromCodeCoverageAttribute : Attribute
	{
	}
}
