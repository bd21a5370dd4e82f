using System.Windows;

namespace DemoAviCreator
{
    public partial class App : Application
    {
    }
}
