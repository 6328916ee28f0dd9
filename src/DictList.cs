using System.Collections.Generic;

/// <summary>
/// A dictionary whose values can also be walked by index, in the order their keys were first added.
/// Setting an existing key replaces its value in place.
/// </summary>
public class DictList<TKey, TValue>
{
	Dictionary<TKey, int> mIndices = new Dictionary<TKey, int>();
	List<TValue> mValues = new List<TValue>();

	public TValue this[TKey key]
	{
		get { return mValues[mIndices[key]]; }
		set
		{
			int index;
			if (mIndices.TryGetValue(key, out index)) {
				mValues[index] = value;
			} else {
				mIndices.Add(key, mValues.Count);
				mValues.Add(value);
			}
		}
	}

	public int Count { get { return mValues.Count; } }

	public TValue GetElementAt(int index)
	{
		return mValues[index];
	}
}
