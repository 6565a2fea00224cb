// Stand-in for the XDMessaging library: only what FauxAPI.Load uses. Nothing sends, so no
// message is ever received.
using System;

namespace XDMessaging
{
    public enum XDTransportMode
    {
        HighPerformanceUI
    }

    public class XDMessagingClient
    {
        public readonly XDBroadcasters Broadcasters = new XDBroadcasters();
        public readonly XDListeners Listeners = new XDListeners();
    }

    public class XDBroadcasters
    {
        public XDBroadcaster GetBroadcasterForMode(XDTransportMode mode) { return new XDBroadcaster(); }
    }

    public class XDListeners
    {
        public XDListener GetListenerForMode(XDTransportMode mode) { return new XDListener(); }
    }

    public class XDBroadcaster
    {
    }

    public class XDListener
    {
        /// <summary>
        /// The body is empty here, so no channel is joined, unlike XDMessaging, whose listener
        /// starts receiving messages on the named channel.
        /// </summary>
        public void RegisterChannel(string channelName) { }

#pragma warning disable CS0067
        public event EventHandler<XDMessageEventArgs> MessageReceived;
#pragma warning restore CS0067
    }

    public class XDMessageEventArgs : EventArgs
    {
        public DataGram DataGram { get; set; }
    }

    public class DataGram
    {
        public string Channel { get; set; }
        public string Message { get; set; }
    }
}
