// Stand-in for Mono.Android: the Android types the app's platform code uses.
namespace Android.Content
{
    public class Context
    {
    }
}

namespace Android.App
{
    public class Activity : Android.Content.Context
    {
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }
}
