/*
 * Fixed Android resource ids that let code refer to the app icon and the logo by name.
 */
namespace HiveMonitoring.Droid
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int Icon = 0x7f020000;
        }

        public partial class Mipmap
        {
            public const int ic_logo = 0x7f030000;
        }
    }
}
