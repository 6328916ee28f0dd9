/*
 * Wraps a string as its own key type with implicit string conversions; Leaderboard.Begin converts
 * each key back to string for native registration.
 */
using UnityEngine;

namespace atrophy
{

[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
public class LeaderboardKey
{
    #region ctor
    public LeaderboardKey(string key) { mValue = key; }
    #endregion

    #region public implicit ops
    public static implicit operator LeaderboardKey(string value)
    {
        return new LeaderboardKey(value);
    }

    public static implicit operator string(LeaderboardKey key)
    {
        return key.mValue;
    }
    #endregion

    #region private
    string mValue;
    #endregion
}
}
