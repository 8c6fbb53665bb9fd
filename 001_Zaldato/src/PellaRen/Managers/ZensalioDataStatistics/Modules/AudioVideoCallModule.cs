/*
 * Declares the call statistics module tagged 01006000: enums for call type, where the call was
 * started, the call's action and an operation step, each member paired with a string label through
 * the attribute, and private fields describing one call.
 */
using PellaRen.Managers.ZensalioDataStatistics.Attributes;
using System;

namespace PellaRen.Managers.ZensalioDataStatistics.Modules
{
    [ZensalioDataStatistic("01006000")]
    public class AudioVideoCallModule : BaseModule
    {
        //1.通话类型（字符串）
        public enum CallTypeEnum
        {

            /// <summary>
            /// Each label is the attribute's third argument; the enum's integer values are separate
            /// from these strings.
            /// </summary>
            [ZensalioDataStatistic(null, null, "normal_call")]
            NormalCall = 0,
            [ZensalioDataStatistic(null, null, "group_call")]
            GroupCall = 1,
        }

        public enum CallFromEnum
        {

            [ZensalioDataStatistic(null, null, "chat")]
            Chat = 0,
            [ZensalioDataStatistic(null, null, "contacts")]
            Contacts = 1,
            [ZensalioDataStatistic(null, null, "recent_chats")]
            RecentChats = 2,
            [ZensalioDataStatistic(null, null, "ringing")]
            Ringing = 3,
            [ZensalioDataStatistic(null, null, "right_click")]
            RightClick = 4,
        }


        public enum ActionEnum
        {
            [ZensalioDataStatistic(null, null, "calling")]
            Calling = 0,
            [ZensalioDataStatistic(null, null, "joining")]
            Joining = 1,
            /// <summary>
            /// The label cancel also appears on OperationEnum.Cancel, so the string alone does not
            /// show which enum it came from.
            /// </summary>
            [ZensalioDataStatistic(null, null, "cancel")]
            Cancel = 2,
            [ZensalioDataStatistic(null, null, "decline")]
            Decline = 3,
            [ZensalioDataStatistic(null, null, "timeout")]
            Timeout = 4,
        }

        public enum OperationEnum
        {

            [ZensalioDataStatistic(null, null, "show")]
            Show = 0,
            [ZensalioDataStatistic(null, null, "choose")]
            Choose = 1,
            [ZensalioDataStatistic(null, null, "use")]
            Use = 2,
            [ZensalioDataStatistic(null, null, "cancel")]
            Cancel = 3,
        }

        /// <summary>
        /// Until assigned, the enum fields hold their zero members, the strings null and the bools
        /// false.
        /// </summary>
        private CallTypeEnum callType;
        private string peerId;
        private CallFromEnum callFrom;
        private ActionEnum action;
        /// <summary>
        /// Unsigned 64-bit, so these values cannot be negative.
        /// </summary>
        private System.UInt64 startTime;
        private System.UInt64 duration;
        private bool isVideo;
        private bool isConnected;
        private string callId;
        private string extraInfo;
    }
}
