// Imported by files that use none of its types; declared so the imports resolve.
namespace MT.View
{
}
