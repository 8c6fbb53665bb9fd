using System;

namespace Zaldato.Main.Updater
{
    /// <summary>
    /// Arguments of LocalUpdateSource.GetFeedContentSuccessEvent.
    /// </summary>
    public class GetFeedContentSuccessArgs : EventArgs
    {
    }
}
