/*
 * Holds the data shapes exchanged with the content service and stored on the device, read and
 * written as JSON with PilotService's options, so enum values travel as their names. Toasts is the
 * stored record of toasted items. ToastsReply, LiveTileData and FlightInfo come back from the
 * service, and DeviceRegistrationMessage is posted when a device or channel is registered.
 */
using System;
using System.Collections.Generic;

namespace PilotContracts.DataContracts
{
    public enum ToastType
    {
        Mission,
        Alert,
        Announcement,
    }

    public enum AnnouncementType
    {
        Announcement,
        Alert,
    }

    public class ToastData
    {
        public string ContentId { get; set; }
        public bool Viewed { get; set; }
        public string ToastTitle { get; set; }
        public string ToastText { get; set; }
        /// <summary>
        /// Serialized by name, such as "Alert", so renaming a member changes the JSON and breaks
        /// files already stored.
        /// </summary>
        public ToastType ToastType { get; set; }
    }

    /// <summary>
    /// The items already toasted, as stored on the device.
    /// </summary>
    public class Toasts
    {
        /// <summary>
        /// Starts empty, so a new record can take items without a null check; JSON that carries an
        /// explicit null still sets it to null.
        /// </summary>
        public List<ToastData> ToastList { get; set; } = new List<ToastData>();
    }

    public class ToastsReply
    {
        public List<ToastData> Toasts { get; set; }
    }

    public class PilotAlert
    {
        public AnnouncementType Type { get; set; }
        public string Title { get; set; }
    }

    public class PilotQuest
    {
        public string Title { get; set; }
    }

    public class LiveTileData
    {
        public List<PilotAlert> Announcements { get; set; }
        public List<PilotQuest> Quests { get; set; }
    }

    /// <summary>
    /// The newest build offered to a device.
    /// </summary>
    public class FlightInfo
    {
        public string BuildLab { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
    }

    public class DeviceDetails
    {
        public string Name { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string DeviceFamily { get; set; }
        public string DeviceFamilyVersion { get; set; }
    }

    public class DeviceRegistrationMessage
    {
        public DeviceDetails Details { get; set; }
        public string DeviceId { get; set; }
        public string MemberId { get; set; }
        public string MemberSecret { get; set; }
        public string ChannelUri { get; set; }
        /// <summary>
        /// A value type, so a message built without an expiry still sends the default value rather
        /// than omitting it.
        /// </summary>
        public DateTimeOffset ExpirationTime { get; set; }
    }
}
