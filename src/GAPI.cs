// Namespace imported by the move behaviours; nothing in it is needed here.
namespace GAPI
{
}
