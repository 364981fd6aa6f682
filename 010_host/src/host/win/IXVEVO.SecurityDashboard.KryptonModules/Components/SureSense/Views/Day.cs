/*
 * Wraps one DayOfWeek for a day picker list and shows its name in the current UI language.
 */
using ValneMex;
using IXVEVO.SecurityDashboard.Sdk.UI.ChildWindow;
using MahApps.Metro.Controls.Dialogs;
using Stylet;
using System;
using System.Threading;


namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SureSense.Views
{
    public sealed class Day : PropertyChangedBase
    {
        public Day(DayOfWeek day)
        {
            WeekDay = day;
        }

        public DayOfWeek WeekDay { get; }

        /// <summary>
        /// Read on each access; the enum name is used if the culture gives null.
        /// </summary>
        public string Name => Thread.CurrentThread.CurrentUICulture.DateTimeFormat.GetDayName(WeekDay) ?? WeekDay.ToString();
    }
}
