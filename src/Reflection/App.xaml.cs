using System.Windows;

namespace Reflection
{
    public partial class App : Application
    {
    }
}
