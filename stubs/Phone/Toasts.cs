// Stand-in for the phone platform's toasts (Windows.UI.Notifications) and their XML
// (Windows.Data.Xml.Dom, handed on to System.Xml). A shown toast is kept in
// ToastNotificationManager.History and its text printed.
using System;
using System.Collections.Generic;

namespace Windows.Data.Xml.Dom
{
    public class XmlDocument : global::System.Xml.XmlDocument
    {
    }
}

namespace Windows.UI.Notifications
{
    using Windows.Data.Xml.Dom;

    public enum ToastTemplateType
    {
        /// <summary>
        /// The platform's ToastTemplateType has eight templates; this stub has only ToastText01.
        /// </summary>
        ToastText01
    }

    public sealed class ToastNotification
    {
        public ToastNotification(XmlDocument content)
        {
            Content = content;
        }

        public XmlDocument Content { get; private set; }
    }

    public sealed class ToastNotifier
    {
        internal ToastNotifier()
        {
        }

        public void Show(ToastNotification notification)
        {
            ToastNotificationManager.History.Add(notification);
            // Prints the text instead of showing the toast on screen, and keeps every shown toast
            // in History.
            Console.WriteLine("Toast: " + notification.Content.InnerText);
        }
    }

    public sealed class ToastNotificationHistory
    {
        private readonly List<ToastNotification> _shown = new List<ToastNotification>();

        internal ToastNotificationHistory()
        {
        }

        internal void Add(ToastNotification notification)
        {
            _shown.Add(notification);
        }

        public IReadOnlyList<ToastNotification> GetHistory()
        {
            return _shown.ToArray();
        }

        public void Clear()
        {
            _shown.Clear();
        }
    }

    public static class ToastNotificationManager
    {
        private static readonly ToastNotificationHistory _history = new ToastNotificationHistory();

        public static ToastNotificationHistory History
        {
            get { return _history; }
        }

        public static XmlDocument GetTemplateContent(ToastTemplateType type)
        {
            var xml = new XmlDocument();
            xml.LoadXml("<toast><visual><binding template=\"" + type + "\"><text id=\"1\"></text></binding></visual></toast>");
            return xml;
        }

        public static ToastNotifier CreateToastNotifier()
        {
            return new ToastNotifier();
        }
    }
}
