namespace atrophy
{
	public static class Math
	{
		/// <summary>
		/// True when both values lie on the same side of zero; zero counts as positive.
		/// </summary>
		public static bool HaveSameSign(float a, float b)
		{
			return (a < 0f) == (b < 0f);
		}
	}
}
