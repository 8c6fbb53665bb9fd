/*
 * Adapts two delegates to IStatCallback so that a sender can report each request's outcome; the
 * success and failure calls just invoke the matching action.
 */
using System;

namespace Stat.src.callback
{
    internal class StatSendCallback : IStatCallback
    {
        private Action<int> onSendSucAction;
        private Action<int, int, string> onSendFailAction;

        /// <summary>
        /// Neither action is checked here, so a null one throws NullReferenceException only when
        /// that outcome is reported.
        /// </summary>
        public StatSendCallback(Action<int> onSendSucAction, Action<int, int, string> onSendFailAction)
        {
            this.onSendSucAction = onSendSucAction;
            this.onSendFailAction = onSendFailAction;
        }
        
        public void onSendFail(int resCode, int errCode, string errMsg)
        {
            onSendFailAction(resCode, errCode, errMsg);
        }

        public void onSendSuccess(int resCode)
        {
            onSendSucAction(resCode);
        }
    }
}
