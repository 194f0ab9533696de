using System;

namespace CaldeLor.Lib.Base;

/// <summary>
/// An exception what transport a message from the core to the winUi libaries.
/// </summary>
public class MsgException : Exception
{
    /// <summary>
    /// Creates the exception with the message <paramref name="msg"/>.
    /// </summary>
    /// <param name="msg">The message.</param>
    public MsgException(string msg) : base(msg)
    { }
}
