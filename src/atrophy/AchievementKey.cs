/*
 * Wraps a string as its own key type that converts implicitly to and from string, so either form
 * can be passed where the other is expected.
 */
using UnityEngine;

namespace atrophy
{

[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
public class AchievementKey
{
    #region ctor
    public AchievementKey(string key) { mValue = key; }
    #endregion

    #region public implicit ops
    public static implicit operator AchievementKey(string value)
    {
        return new AchievementKey(value);
    }

    public static implicit operator string(AchievementKey key)
    {
        return key.mValue;
    }
    #endregion

    #region private
    string mValue;
    #endregion
}
}
