// Xamarin.Android's generated resource ids, kept by hand: only the ids the app uses.
namespace MobileUI.Droid
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int no_icon_buildicon = 0x7f020000;
        }

        public partial class Id
        {
            public const int customViewContainer = 0x7f050000;
            public const int splash = 0x7f050001;
            public const int text = 0x7f050002;
            public const int webView = 0x7f050003;
        }

        public partial class Layout
        {
            public const int Main = 0x7f030000;
        }
    }
}
