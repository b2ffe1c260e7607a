// Namespace imported by GameLuaInterface.2.cs; nothing in it is needed.
namespace EatAll
{
}
