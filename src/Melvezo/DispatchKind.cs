/*
 * Kinds of dispatch a handler registers for; ChoreSignalMessages uses Message.
 */
namespace Melvezo
{
    public enum DispatchKind
    {
        Message,
        Request,
        Reply,
        Query,
    }
}
