/*
 * Public entry point that forwards report, URL and network-state calls to an IStat, either one
 * passed in or a StatImpl that createNewInstance builds from the caller's sender, info provider,
 * event factory and logger; SendData carries the encoded bytes of a batch to the HTTP sender.
 */
using System;
using System.Collections.Generic;
using Stat.src;

namespace Stat
{
  public class ZensalioStat
  {
    
    private IStat stat;
    private SenderCallback callback;
    
    public static ZensalioStat createNewInstance(string appId, string reportUrl, HttpSenderDelegate httpSendDelegate, StatInfoProvider infoProvider, EventFactory factory, Logger logger) {
      return new ZensalioStat(StatImpl.newInstance(appId, reportUrl, httpSendDelegate, infoProvider, factory, logger));
    }
    
    public ZensalioStat(IStat statDelegate) {
      this.stat = statDelegate;
    }
    
    /** Report an event to Stat. */
    public void report(String eventId, Dictionary<String, String> eventMap, bool immediately = false) {
      this.stat.report(eventId, eventMap, immediately);
    }
    
    /** Set the target url for reporting request. */
    public void setReportUrl(String newReportUrl) {
      this.stat.setReportUrl(newReportUrl);
    }
    
    /** Report network state changes. */
    public void onNetworkStateChanged(int state) {
      this.stat.onNetworkStateChanged(state);
    }
  }
  
  /** A data object for sending via http. */
  public struct SendData
  {
    
    public SendData(byte[] data) {
      this.data = data;
    }
    
    public byte[] data { get; }
  }
}
