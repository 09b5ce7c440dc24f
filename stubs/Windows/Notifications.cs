// Stand-in for the Windows Runtime's Windows.UI.Notifications and its XML document: Windows is the host and does
// not run here, so a shown toast is written to standard output in place of the screen.
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Data.Xml.Dom;

namespace Windows.Data.Xml.Dom
{
    public sealed class XmlDocument : System.Xml.XmlDocument
    {
        public new IReadOnlyList<System.Xml.XmlElement> GetElementsByTagName(string name)
        {
            return base.GetElementsByTagName(name).Cast<System.Xml.XmlElement>().ToList();
        }
    }
}

namespace Windows.UI.Notifications
{
    public enum ToastTemplateType
    {
        ToastText02
    }

    public static class ToastNotificationManager
    {
        /// <summary>
        /// ToastText02: a title and one line of content.
        /// </summary>
        public static XmlDocument GetTemplateContent(ToastTemplateType type)
        {
            var document = new XmlDocument();
            document.LoadXml("<toast><visual><binding template=\"" + type + "\"><text id=\"1\"/><text id=\"2\"/></binding></visual></toast>");
            return document;
        }

        public static ToastNotifier CreateToastNotifier()
        {
            return new ToastNotifier();
        }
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
            foreach (var text in notification.Content.GetElementsByTagName("text"))
            {
                Console.WriteLine("Toast: " + text.InnerText);
            }
        }
    }
}
