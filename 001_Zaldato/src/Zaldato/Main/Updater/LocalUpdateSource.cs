/*
 * NAppUpdate update source that announces successfully fetched feed content through
 * GetFeedContentSuccessEvent.
 */
using Imo.Dispatcher;
using Imo.Dispatcher.Base;
using NAppUpdate.Framework;
using NAppUpdate.Framework.Sources;
using System;

namespace Zaldato.Main.Updater
{
    internal partial class LocalUpdateSource : IUpdateSource
    {
        public event EventHandler<GetFeedContentSuccessArgs>? GetFeedContentSuccessEvent;
    }
}
