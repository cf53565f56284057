// Stand-in for Mono.Android: the Android types the app's platform code uses.
namespace Android.Content
{
    public partial class Context
    {
    }
}

namespace Android.App
{
    public partial class Activity : Android.Content.Context
    {
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }
}
