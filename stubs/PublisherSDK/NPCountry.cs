// Stand-in for the publisher SDK's NPCountry.
namespace NPA
{
    public enum NPCountry
    {
        Unknown,
    }
}
