using System.Windows;

namespace BatchConvertVR2SBS
{
    public partial class App : Application
    {
    }
}
