using System.Windows;

namespace InstagramAutoUpdate
{
    public partial class App : Application
    {
    }
}
