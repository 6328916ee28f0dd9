/*
 * Holds a project name and a save directory as plain public fields.
 */
namespace atrophy
{
	public class KernelConfig
	{
		public string projectName;
		public string saveDir;
	}
}
