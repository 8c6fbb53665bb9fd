using Microsoft.VisualBasic.ApplicationServices;

namespace Zaldato.Main
{
    /// <summary>
    /// 单实例应用程序包装
    /// </summary>
    internal class SingleInstanceAppWrpper : WindowsFormsApplicationBase
    {
        /// <summary>
        /// The WPF App instance that this Windows Forms single-instance wrapper hosts.
        /// </summary>
        private App _app;
    }
}
