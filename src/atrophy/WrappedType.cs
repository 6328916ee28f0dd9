using System;

namespace atrophy
{

/// <summary>
/// Wrapped type is just a class to wrap simple types like enums, floats and ints
/// into a class that can be put in a list box, and work with more advanced type checking
/// </summary>
public class WrappedType<T> : IEquatable<WrappedType<T>> {

	T mValue;

	public WrappedType( T value ) {
		mValue = value;
	}

	/// <summary>
	/// Returns a <see cref="System.String"/> that represents the current <see cref="atrophy.WrappedType{T}"/>.
	/// </summary>
	/// <returns>A <see cref="System.String"/> that represents the current <see cref="atrophy.WrappedType{T}"/>.</returns>
	public override string ToString ()
	{
		return mValue.ToString();
	}

	public override bool Equals (object other)
	{
		return other is WrappedType<T> && this == ( (WrappedType<T>) other );
	}

	public override int GetHashCode ()
	{
		// Hashes the wrapped value so equal values hash alike, matching Equals.
		return mValue.GetHashCode();
	}

	public bool Equals( WrappedType<T> other ) {
		return !ReferenceEquals( other, null ) && mValue.Equals( other.mValue );
	}

	/// <summary>
	/// Compares the wrapped values, not the references, so two wrappers holding the same value are
	/// equal; a null wrapper equals only null.
	/// </summary>
	public static bool operator == (WrappedType<T> x, WrappedType<T> y) {
		return ReferenceEquals( x, null ) ? ReferenceEquals( y, null ) : x.Equals( y );
	}

	public static bool operator != (WrappedType<T> x, WrappedType<T> y) {
		return !(x == y);
	}

	/// <summary>
	/// Both conversions are explicit, so wrapping and unwrapping are visible at the call site.
	/// </summary>
	public static explicit operator WrappedType<T> (T value) {
		return new WrappedType<T>(value);
	}

	public static explicit operator T (WrappedType<T> that) {
		return that.mValue;
	}
}
} // namespace atrophy
