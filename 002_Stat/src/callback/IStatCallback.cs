/*
 * Outcome callback passed to HttpSenderDelegate.report for each send.
 */
namespace Stat.src.callback
{
    public interface IStatCallback
    {
        void onSendSuccess(int resCode);
        void onSendFail(int resCode, int errCode, string errMsg);
    }
}
