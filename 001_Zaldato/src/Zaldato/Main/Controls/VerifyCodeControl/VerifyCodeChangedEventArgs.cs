/*
 * Event data for a change of the entered verification code.
 */
using System;

namespace Zaldato.Main.Controls.VerifyCodeControl
{
    /// <summary>
    /// 验证码改变事件参数
    /// </summary>
    public class VerifyCodeChangedEventArgs : EventArgs
    {
        private readonly string _code;
    }
}
