// Stand-in for iOS's AudioToolbox, CallKit and MessageUI frameworks: the app imports them but uses nothing of them.
// A namespace is seen from another assembly only through a type in it, hence one internal marker each.
namespace AudioToolbox
{
	static class Namespace
	{
	}
}

namespace CallKit
{
	static class Namespace
	{
	}
}

namespace MessageUI
{
	static class Namespace
	{
	}
}
