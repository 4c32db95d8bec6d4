/*
 * Initializes MvvmLight's DispatcherHelper once, when the App type is first used.
 */
using System.Windows;
using GalaSoft.MvvmLight.Threading;

namespace HandPunchServiceManager
{
    public partial class App : Application
    {
        static App()
        {
            DispatcherHelper.Initialize();
        }
    }
}
