namespace PellaRen.Managers.ZensalioDataStatistics
{
    /// <summary>
    /// Base of the statistics modules; each module names its report with a
    /// ZensalioDataStatistic attribute and keeps the values it reports in its own fields.
    /// </summary>
    public abstract class BaseModule
    {
    }
}
