/*
 * Builds ToastText02 toast XML. The first text element gets the title and the second the
 * description, and an optional launch attribute on the toast root carries an app URL.
 */
using System;
using System.Globalization;
using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;

namespace PilotsHubApp.BackgroundWorker
{
    internal static class ToastUtilities
    {
        public static XmlDocument CreateToastTemplate(string title, string description, string appurl = "")
        {
            var toastXml = ToastNotificationManager.GetTemplateContent(ToastTemplateType.ToastText02);
            var toastTextItems = toastXml.GetElementsByTagName("text");

            // The template must supply at least two text elements, because indexes 0 and 1 are
            // both written below.
            if (toastTextItems.Count < 2)
            {
                throw new ArgumentOutOfRangeException(string.Format(CultureInfo.InvariantCulture, "Not enough text elements in ToastTemplateType: {0}", ToastTemplateType.ToastText02));
            }

            toastTextItems[0].AppendChild(toastXml.CreateTextNode(title));
            toastTextItems[1].AppendChild(toastXml.CreateTextNode(description));

            // A null, empty or whitespace appurl leaves the toast without a launch attribute.
            if (!string.IsNullOrWhiteSpace(appurl))
            {
                IXmlNode toastLaunchAttribute = toastXml.GetElementsByTagName("toast")[0];
                var toastLaunch = toastXml.CreateAttribute("launch");
                toastLaunch.Value = appurl;
                toastLaunchAttribute.Attributes.SetNamedItem(toastLaunch);
            }
            return toastXml;
        }
    }
}
