/*
 * Wraps a two-float complex number whose arithmetic runs in the native library through P/Invoke,
 * and gives indexed access to float and complex buffers that live at a raw pointer. Each operator
 * takes its operands by value and passes those local copies to the matching native function by
 * reference. The array classes read and write straight through the pointer, with no copy and no
 * bounds check.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using System;

/// <summary>
/// Sequential layout keeps r before i, so the struct can cross to and from the native functions as
/// a pair of floats.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct Complex
{
  public float r;
  public float i;

  [DllImport("native")]
  static extern Complex Complex_Add(ref Complex l, ref Complex r);
  [DllImport("native")]
  static extern Complex Complex_Sub(ref Complex l, ref Complex r);
  [DllImport("native")]
  static extern Complex Complex_Mul(ref Complex l, ref Complex r);
  [DllImport("native")]
  static extern Complex Complex_Div(ref Complex l, ref Complex r);
  [DllImport("native")]
  static extern Complex Complex_Scale(ref Complex c, float s);
  [DllImport("native")]
  static extern Complex Complex_Conj(ref Complex c);
  [DllImport("native")]
  static extern float Complex_Mag(ref Complex c);
  [DllImport("native")]
  static extern Complex Complex_Neg(ref Complex c);

  public static Complex operator +(Complex l, Complex r)
  {
    return Complex_Add(ref l, ref r);
  }

  public static Complex operator -(Complex l, Complex r)
  {
    return Complex_Sub(ref l, ref r);
  }

  public static Complex operator *(Complex l, Complex r)
  {
    return Complex_Mul(ref l, ref r);
  }

  public static Complex operator /(Complex l, Complex r)
  {
    return Complex_Div(ref l, ref r);
  }

  public static Complex operator -(Complex c)
  {
    return Complex_Neg(ref c);
  }

  public static Complex operator *(Complex c, float s)
  {
    return Complex_Scale(ref c, s);
  }

  /// <summary>
  /// Unary plus returns the magnitude as a float, not a Complex, and unary tilde returns the
  /// conjugate.
  /// </summary>
  public static float operator +(Complex c)
  {
    return Complex_Mag(ref c);
  }

  public static Complex operator ~(Complex c)
  {
    return Complex_Conj(ref c);
  }
}

public class FloatArray : IDisposable
{
  IntPtr ptr;
  int length;

  /// <summary>
  /// The wrapper does not allocate anything, so p must point at at least l elements for as long as
  /// the wrapper is indexed.
  /// </summary>
  public FloatArray(IntPtr p, int l)
  {
    ptr = p;
    length = l;
  }

  /// <summary>
  /// index is not checked against len and must lie between 0 and len - 1.
  /// </summary>
  unsafe public float this[int index]
  {
    get { return ((float*)ptr)[index]; }
    set { ((float*)ptr)[index] = value; }
  }

  public int len { get { return length; } }
  /// <summary>
  /// Dispose only drops the pointer and sets len to 0, so the memory stays with whoever supplied
  /// it.
  /// </summary>
  unsafe public void Dispose()
  {
    ptr = default(IntPtr);
    length = 0;
  }
}

public class ComplexArray
{
  IntPtr ptr;
  int length;

  public ComplexArray(IntPtr p, int l)
  {
    ptr = p;
    length = l;
  }

  unsafe public Complex this[int index]
  {
    get { return ((Complex*)ptr)[index]; }
    set { ((Complex*)ptr)[index] = value; }
  }

  public int len { get { return length; } }
  unsafe public void Dispose()
  {
    ptr = default(IntPtr);
    length = 0;
  }
}
