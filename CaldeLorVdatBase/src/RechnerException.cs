/*
 * NeuStart catches it for each action, logs the message and continues.
 */
using CaldeLor.Lib.Base;

namespace CaldeLor.Vdat.Base;

public class RechnerException : MsgException
{
  public RechnerException(string msg)
    : base(msg)
  {
    
  }
}
