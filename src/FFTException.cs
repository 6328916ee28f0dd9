/*
 * Exception type whose three constructors pass any message and inner exception to Exception.
 */
using System;
public class FFTException : Exception {
    public FFTException() {
    }
    public FFTException(string message) : base(message) {
    }
    public FFTException(string message, Exception inner) : base(message, inner) {
    }


}
