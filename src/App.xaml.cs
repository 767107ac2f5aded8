/*
 * Application class holding one shared Window_SetChannel reference, which starts as null.
 */
using System.Windows;

namespace SmartFlow
{
    public partial class App : Application
    {
        public Window_SetChannel _Win_SetChannel = null;
    }
}
