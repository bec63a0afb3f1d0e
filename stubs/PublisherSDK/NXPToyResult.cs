// Stand-in for the publisher SDK's NXPToyResult.
namespace NPA
{
    public class NXPToyResult : NXPResult
    {
    }
}
