// Stand-in for the Windows host: the XML DOM (handed on to System.Xml), tile and toast templates
// and notifiers, and the push channel. What the tile and toasts are given is recorded in host.json.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Windows.Data.Xml.Dom;
using SystemXml = System.Xml;

namespace Windows.Data.Xml.Dom
{
    public interface IXmlNode
    {
        XmlNamedNodeMap Attributes { get; }
        IXmlNode AppendChild(IXmlNode newChild);
    }

    public sealed class XmlNode : IXmlNode
    {
        internal XmlNode(SystemXml.XmlNode node)
        {
            Node = node;
        }

        internal SystemXml.XmlNode Node { get; }

        public string Value
        {
            get => Node.Value;
            set => Node.Value = value;
        }

        public XmlNamedNodeMap Attributes => new XmlNamedNodeMap(Node.Attributes);

        public IXmlNode AppendChild(IXmlNode newChild)
        {
            Node.AppendChild(((XmlNode)newChild).Node);
            return newChild;
        }
    }

    public sealed class XmlNamedNodeMap
    {
        private readonly SystemXml.XmlAttributeCollection _attributes;

        internal XmlNamedNodeMap(SystemXml.XmlAttributeCollection attributes)
        {
            _attributes = attributes;
        }

        public IXmlNode SetNamedItem(IXmlNode node)
        {
            _attributes.SetNamedItem(((XmlNode)node).Node);
            return node;
        }
    }

    public sealed class XmlNodeList
    {
        private readonly SystemXml.XmlNodeList _nodes;

        internal XmlNodeList(SystemXml.XmlNodeList nodes)
        {
            _nodes = nodes;
        }

        public int Count => _nodes.Count;
        public uint Length => (uint)_nodes.Count;
        [IndexerName("ItemAt")]
        public IXmlNode this[int index] => new XmlNode(_nodes[index]);

        public IXmlNode Item(uint index) => this[(int)index];
    }

    public sealed class XmlDocument
    {
        private readonly SystemXml.XmlDocument _document = new SystemXml.XmlDocument();

        public void LoadXml(string xml) => _document.LoadXml(xml);

        public string GetXml() => _document.OuterXml;

        public XmlNodeList GetElementsByTagName(string tagName) => new XmlNodeList(_document.GetElementsByTagName(tagName));

        public XmlNode CreateTextNode(string data) => new XmlNode(_document.CreateTextNode(data));

        public XmlNode CreateAttribute(string name) => new XmlNode(_document.CreateAttribute(name));
    }
}

namespace Windows.UI.Notifications
{
    public enum TileTemplateType
    {
        TileSquare150x150Text04,
        TileSquare310x310Text01,
        TileWide310x150Text05,
        TileWide310x150Text10,
    }

    public enum ToastTemplateType
    {
        ToastText02,
    }

    public static class TileUpdateManager
    {
        /// <summary>
        /// A template with empty text elements: one for TileSquare150x150Text04, two for the others.
        /// </summary>
        public static XmlDocument GetTemplateContent(TileTemplateType type)
        {
            var texts = type == TileTemplateType.TileSquare150x150Text04 ? "<text id=\"1\"/>" : "<text id=\"1\"/><text id=\"2\"/>";
            var document = new XmlDocument();
            document.LoadXml($"<tile><visual><binding template=\"{type}\">{texts}</binding></visual></tile>");
            return document;
        }

        public static TileUpdater CreateTileUpdaterForApplication() => new TileUpdater();
    }

    public sealed class TileNotification
    {
        public TileNotification(XmlDocument content)
        {
            Content = content;
        }

        public XmlDocument Content { get; }
    }

    /// <summary>
    /// Records the app tile: without the queue enabled, an update replaces what the tile shows.
    /// </summary>
    public sealed class TileUpdater
    {
        public void EnableNotificationQueue(bool enable)
        {
            Host.State.TileQueueEnabled = enable;
            Host.Save();
        }

        public void Clear()
        {
            Host.State.TileQueue.Clear();
            Host.Save();
        }

        public void Update(TileNotification notification)
        {
            if (!Host.State.TileQueueEnabled)
            {
                Host.State.TileQueue.Clear();
            }
            // With the queue enabled, this list grows without limit, while Windows cycles at most
            // five tile notifications.
            Host.State.TileQueue.Add(notification.Content.GetXml());
            Host.Save();
        }
    }

    public static class ToastNotificationManager
    {
        public static XmlDocument GetTemplateContent(ToastTemplateType type)
        {
            var document = new XmlDocument();
            document.LoadXml($"<toast><visual><binding template=\"{type}\"><text id=\"1\"/><text id=\"2\"/></binding></visual></toast>");
            return document;
        }

        public static ToastNotifier CreateToastNotifier() => new ToastNotifier();
    }

    public sealed class ToastNotification
    {
        public ToastNotification(XmlDocument content)
        {
            Content = content;
        }

        public XmlDocument Content { get; }
    }

    public sealed class ToastNotifier
    {
        public void Show(ToastNotification notification)
        {
            // Only records the XML; unlike Windows, nothing is shown to the user.
            Host.State.Toasts.Add(notification.Content.GetXml());
            Host.Save();
        }
    }
}

namespace Windows.Networking.PushNotifications
{
    public sealed class PushNotificationChannel
    {
        public string Uri { get; init; }
        public DateTimeOffset ExpirationTime { get; init; }
    }

    public static class PushNotificationChannelManager
    {
        /// <summary>
        /// The device's channel, valid for 30 days; the .invalid address is never reached.
        /// </summary>
        public static Foundation.IAsyncOperation<PushNotificationChannel> CreatePushNotificationChannelForApplicationAsync()
        {
            var channel = new PushNotificationChannel { Uri = $"https://notify.invalid/{Host.State.Device.DeviceId:N}", ExpirationTime = DateTimeOffset.Now.AddDays(30) };
            return Task.FromResult(channel).AsAsyncOperation();
        }
    }
}
