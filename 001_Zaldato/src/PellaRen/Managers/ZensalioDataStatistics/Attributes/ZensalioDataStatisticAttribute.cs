using System;

namespace PellaRen.Managers.ZensalioDataStatistics.Attributes
{
    /// <summary>
    /// Marks what a statistics module reports: on a module class, the data id that identifies the
    /// report; on a field of one of its enums, the string the value is reported as.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
    public class ZensalioDataStatisticAttribute : Attribute
    {
        /// <summary>
        /// For an enum field, as the modules set it through ContentValue alone.
        /// </summary>
        public ZensalioDataStatisticAttribute()
        {
        }

        /// <summary>
        /// For a module class: the data id, kept as a string so its leading zero survives.
        /// </summary>
        public ZensalioDataStatisticAttribute(string dataId)
        {
            DataId = dataId;
        }

        /// <summary>
        /// For an enum field; the modules pass null for the data id and the content key.
        /// </summary>
        public ZensalioDataStatisticAttribute(string dataId, string contentKey, string contentValue)
        {
            DataId = dataId;
            ContentKey = contentKey;
            ContentValue = contentValue;
        }

        /// <summary>
        /// The id of the module's report; null on an enum field.
        /// </summary>
        public string DataId { get; }

        /// <summary>
        /// The key given with a content value; null wherever the modules use the attribute.
        /// </summary>
        public string ContentKey { get; }

        /// <summary>
        /// The string an enum value is reported as, in place of its number.
        /// </summary>
        public string ContentValue { get; set; }
    }
}
