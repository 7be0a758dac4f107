using System.Windows;

namespace TELID280_3Da_EvalTool
{
    /// <summary>
    /// The program's start; App.xaml opens MainWindow.
    /// </summary>
    public partial class App : Application
    {
    }
}
