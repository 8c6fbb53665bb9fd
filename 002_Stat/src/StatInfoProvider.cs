/*
 * Values supplied by the host about the device, account, location, network and app, used to build
 * events. SendManager and DataPacker only pass the provider on to EventFactory when single and
 * merged events are created. The factory therefore decides which getters are read.
 */
using System.Collections.Generic;

namespace Stat
{
    public interface StatInfoProvider
    {
        string getDeviceId();

        int getUid();

        string getHdid();

        string getMac();

        string getCountryCode();

        string getUserId();

        string getUserType();

        string getLinkType();

        string getAdvertisingId();

        string getAccountCountryCode();

        string getSIMCountryCode();

        int getLatitude();

        int getLongitude();

        string getOSType();

        string getOSDesc();

        string getYySDKVer();

        string getPhoneNo();

        int getClientIP();

        string getImei();

        string getImsi();

        long getAdjustedTs();

        int getLinkdState();

        string getAppsflyerId();

        string getAppChannel();

        string getViewerGender();

        string getMarketSource();

        int getLoginState();

        string getProvince();

        long getUid64();

        int getVersionCode();

        Dictionary<string, string> getCommonReserveMap();

        Dictionary<string, string> getDauReserveMap();
    }
}
