/*
 * Result callback for one report: success with its response code, or failure details.
 */
namespace Stat
{
    /**
  * 上报数据的回调。
  */
    public interface SenderCallback
    {
        void onSendSuccess(int resCode);
        void onSendFail(int resCode, int errCode, string errMsg);
    }
}
