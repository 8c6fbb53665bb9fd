/*
 * Event data raised once the verification code is complete.
 */
using System;

namespace Zaldato.Main.Controls.VerifyCodeControl
{
    /// <summary>
    /// 验证码完成事件参数
    /// </summary>
    public class VerifyCodeCompletedEventArgs : EventArgs
    {
        private readonly string _code;
    }
}
