// RegisterMobileController imports the namespace TinyCore but takes nothing from it; it only has to exist.
namespace TinyCore
{
}
