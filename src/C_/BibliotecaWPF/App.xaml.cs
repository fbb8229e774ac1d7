using System.Windows;

namespace BibliotecaWPF
{
    public partial class App : Application
    {
    }
}
