// Namespace imported by GameLuaInterface.ObjectComponent.cs; nothing in it is needed.
namespace EatAll
{
}
