/*
 * Reconciles toasts reported by the server with the list persisted through PersistencyDataService,
 * shows notifications for new unread items and saves the updated list. ToastNewContent reads the
 * stored data and picks server items whose ContentId is not stored yet. It passes those to
 * SendToast, then writes back the stored items the server still reports plus the new ones.
 * SendToast shows one summary toast for several unread items or a deep-linked toast for a single
 * one.
 */
using PilotContracts.DataContracts;
using static PilotsHubApp.Core.ApplicationModel;
using PilotsHubApp.DataModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Windows.ApplicationModel.Resources;
using Windows.UI.Notifications;

namespace PilotsHubApp.BackgroundWorker
{
    internal class Toaster : IToaster
    {
        public async Task ToastNewContent(IEnumerable<ToastData> serverToastData)
        {
            var unToastedData = new List<ToastData>();
            var newToastList = new List<ToastData>();

            var toasts = await PersistencyDataService.ReadToastData();

            // With no stored data, every server item goes straight into the saved list, but
            // nothing is toasted because unToastedData stays empty.
            if (toasts == null)
            {
                toasts = new();
                newToastList.AddRange(serverToastData);
            }
            else
            {
                unToastedData = DetermineUnToastedContent(toasts, serverToastData).ToList();
            }

            SendToast(unToastedData);

            // A stored entry is kept only while the server still reports its ContentId, so content
            // the server drops is pruned from storage.
            foreach (var toastedData in toasts.ToastList)
            {
                if (serverToastData.Any(serverData => toastedData.ContentId == serverData.ContentId))
                {
                    newToastList.Add(toastedData);
                }
            }

            newToastList.AddRange(unToastedData);
            await PersistencyDataService.WriteToastData(new() { ToastList = newToastList });
        }

        protected void SendToast(List<ToastData> unToastedData)
        {
            var filteredOutReadToasts = FilterOutReadToasts(unToastedData).ToList();

            if (!filteredOutReadToasts.Any())
            {
                return;
            }

            if (filteredOutReadToasts.Count() > 1)
            {
                var title = ResourceLoader.GetForViewIndependentUse().GetString("SummaryToastTitle");

                var toast = new ToastNotification(ToastUtilities.CreateToastTemplate(title, string.Empty, "insiderhub://"));
                ToastNotificationManager.CreateToastNotifier().Show(toast);
                return;
            }
            else
            {
                var item = filteredOutReadToasts.ElementAt(0);
                var toast = new ToastNotification(ToastUtilities.CreateToastTemplate(item.ToastTitle, item.ToastText, string.Format(CultureInfo.InvariantCulture, "insiderhub://{0}/{1}", this.ToastTypeToAppUrlPart(item.ToastType), item.ContentId)));
                ToastNotificationManager.CreateToastNotifier().Show(toast);
            }
        }

        protected IEnumerable<ToastData> FilterOutReadToasts(List<ToastData> unToastedData)
        {
            return unToastedData.Where(toastData => !toastData.Viewed);
        }

        protected ICollection<ToastData> DetermineUnToastedContent(Toasts alreadyToasted, IEnumerable<ToastData> serviceToasts)
        {
            // Each server item is checked by a linear scan of the stored list, so cost grows with
            // server count times stored count. Duplicate server items are each added.
            ICollection<ToastData> unToastedContent = new List<ToastData>();

            foreach (var serviceToast in serviceToasts)
            {
                var existsInToasted = false;
                foreach (var toasted in alreadyToasted.ToastList)
                {
                    if (toasted.ContentId == serviceToast.ContentId)
                    {
                        existsInToasted = true;
                    }
                }

                if (!existsInToasted)
                {
                    unToastedContent.Add(serviceToast);
                }
            }

            return unToastedContent;
        }

        protected string ToastTypeToAppUrlPart(ToastType toastType)
        {
            return toastType switch
            {
                ToastType.Mission => "quests",
                ToastType.Alert => "alerts",
                ToastType.Announcement => "announcements",
                _ => string.Empty,
            };
        }
    }
}
