/*
 * A message with a success flag; DispatchResult sets the flag before dispatching, so handlers see
 * the result.
 */
namespace Melvezo
{
    public abstract class SuccessMessageBase : MessageBase
    {
        public bool Success
        {
            get { return GetFlag(Flag.Success); }
            set { SetFlag(Flag.Success, value); }
        }

        public bool DispatchResult(bool success, object filter = null)
        {
            Success = success;
            return Dispatch(filter);
        }
    }
}
