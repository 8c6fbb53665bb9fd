using Imo.Dispatcher;
using Imo.Dispatcher.Base;

namespace Zaldato.Main
{
    /// <summary>
    /// 程序入口插件
    /// </summary>
    public class MainEntry : BasePlug
    {
        /// <summary>
        /// 插件实例
        /// </summary>
        private static MainEntry instance;
    }
}
