using System;
using System.Collections.Generic;
using Program.Tests.P009_ValneMex;
using QuaraTec;
using ValneMex;
using Xunit;

namespace Program.Tests.P012_QuaraTec
{
    // The tray host's reminders, driven as Tray drives them, over a device-service property store.
    public class P012ReminderTests
    {
        private const string kInterval = "UserInteraction.BlockedRebootReminderInterval";
        private const string kLastTime = "UserInteraction.LastBlockedRebootReminderTime";
        private const string kDontRemind = "UserInteraction.BlockedRebootDontRemindAgain";
        private const string kPopupData = "UserInteraction.CustomPopupData";

        private class Presence : IUserPresenceTracker
        {
            public bool Present = true;
            public bool IsUserPresent() => Present;
        }

        private static int Now => (int)Helpers.DateTimeToUnixTime(DateTime.UtcNow);

        [Fact]
        public void BlockedRebootReminderShowsAtOnceThenOncePerIntervalUntilDontRemindAgain()
        {
            var ds = FakeDeviceService.Install();
            ds.Values[kInterval] = 60; // minutes
            ds.Values["GetIsToastNotificationAllowed"] = 1;
            ds.Values[kLastTime] = Now - 60;
            int shown = 0;
            var hidden = new List<bool?>();
            var reminder = new BlockedRebootReminder(() => shown++, hidden.Add, new Presence());

            reminder.Start();
            Assert.Equal(1, shown); // the first notice of a new block ignores the last time
            Assert.InRange((int)ds.Values[kLastTime], Now - 5, Now);
            reminder.CheckReminderCallback(null);
            Assert.Equal(1, shown);
            ds.Values[kLastTime] = Now - 3600;
            reminder.CheckReminderCallback(null);
            Assert.Equal(2, shown);

            reminder.UpdateState(true); // closed with "don't remind me again"
            ds.Values[kLastTime] = Now - 3600;
            reminder.CheckReminderCallback(null);
            Assert.Equal(2, shown);
            Assert.Equal(1, ds.Values[kDontRemind]);

            reminder.Stop(); // the block is gone: the popup is hidden
            Assert.Equal(new bool?[] { null }, hidden);
        }

        [Theory]
        [InlineData(0, 0, 0, 1, true)]  // no interval configured
        [InlineData(60, 1, 0, 1, true)] // retail demo mode
        [InlineData(60, 0, 1, 1, true)] // don't remind again
        [InlineData(60, 0, 0, 0, true)] // Windows do-not-disturb
        [InlineData(60, 0, 0, 1, false)] // user away
        public void BlockedRebootReminderStaysQuiet(int interval, int demo, int dontRemind, int toastAllowed, bool present)
        {
            var ds = FakeDeviceService.Install();
            ds.Values[kInterval] = interval;
            ds.Values["GetIsRetailDemoMode"] = demo;
            ds.Values[kDontRemind] = dontRemind;
            ds.Values["GetIsToastNotificationAllowed"] = toastAllowed;
            int shown = 0;
            var reminder = new BlockedRebootReminder(() => shown++, d => { }, new Presence { Present = present });

            reminder.Start();
            reminder.Stop();
            Assert.Equal(0, shown);
            Assert.False(ds.Values.ContainsKey(kLastTime));
        }

        [Theory]
        [InlineData(null, null)]
        [InlineData("{", null)]
        [InlineData("{\"Id\": \"../x\"}", null)] // an id that is not allowed in the popup URL
        [InlineData("{\"Id\": \"3f2a-9c\", \"Closed\": true}", null)]
        [InlineData("{\"Id\": \"3f2a-9c\"}", "3f2a-9c")]
        public void CustomPopupIsDueWhileItsIdIsValidAndItIsNotClosed(string data, string expected)
        {
            FakeDeviceService.Install().Values[kPopupData] = data;
            Assert.Equal(expected, CustomReminder.GetPopupToShow());
        }

        [Fact]
        public void CustomPopupClosedWithoutRemindLaterIsNotShownAgain()
        {
            var ds = FakeDeviceService.Install();
            ds.Values[kPopupData] = "{\"Id\": \"3f2a-9c\"}";
            var reminder = new CustomReminder((id, uri) => { }, new Presence());

            reminder.RememberPopupClosed("3f2a-9c", true);
            reminder.RememberPopupClosed("0000", false); // another popup
            Assert.Equal("3f2a-9c", CustomReminder.GetPopupToShow());
            reminder.RememberPopupClosed("3f2a-9c", false);
            Assert.Null(CustomReminder.GetPopupToShow());
        }
    }
}
