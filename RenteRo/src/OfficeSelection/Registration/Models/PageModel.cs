/*
 * Defines the JSON-bound models for the registration screen: phone input settings per country,
 * auth code input settings and the sign-in handlers, mostly styled through string-keyed property
 * dictionaries applied to views. PhoneInfoModel notifies subscribers through ItemChanged when a
 * country item is selected. ActionInfo_Modelnfo.ActionViewBind decides whether a handler's action
 * label appears at once or only after a countdown, running that countdown on a background task
 * that posts label updates to the main thread.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RenteRo.Views.Common.Controls;
using RenteRo.Views.Common.Models;
using Xamarin.Forms;
using System.Threading;
using System.Threading.Tasks;
using RenteRo.ViewModels;
using Rg.Plugins.Popup.Extensions;
using RenteRo.Views.Common;

namespace RenteRo.Views.OfficeSelection.Registration.Models
{
    [JsonObject]
    public class PageModel : BaseViewModel
    {
        public string OfficeDisplayName { get; set; }
        public PhoneInfoModel PhoneInfo { get; set; }
        public AuthCodeInfoModel AuthCodeInfo { get; set; }
        public UniversalItemStack UniversalItemStack_CommonInfo_Header { get; set; }
        public UniversalItemStack UniversalItemStack_CommonInfo_Bottom { get; set; }
        public UniversalItemStack UniversalItemStack_CommonInfo_Top { get; set; }
        public Dictionary<string, string> StackLayout_WrapperProperties { get; set; }
        public Dictionary<string, string> StackLayout_PhoneProperties { get; set; }

        [JsonObject]
        public class PhoneInfoModel
        {
            public List<Item> Items { get; set; }
            public string SelectionPageTitle { get; set; }
            public event Action<Item> ItemChanged;
            /// <summary>
            /// Raises ItemChanged with the chosen item; with no subscribers the call does nothing.
            /// </summary>
            public void OnSelectItem(Item item)
            {
                if (ItemChanged != null) ItemChanged(item);
            }

            [JsonObject]
            public class Item
            {
                public char PhoneInputMaskVarSimvol { get; set; }
                public string PhoneInputMask { get; set; }
                public string CountryDisplayName { get; set; }
                public Dictionary<string, string> PhoneEntryProperties { get; set; }
                public Dictionary<string, string> CountryFlagImageEntryProperties { get; set; }
                /// <summary>
                /// Returns the "Source" entry of the flag image properties, or null when that key
                /// is absent.
                /// </summary>
                public string IMG
                {
                    get
                    {
                        if (!CountryFlagImageEntryProperties.ContainsKey("Source")) return null;
                        return CountryFlagImageEntryProperties["Source"];
                    }
                }
            }
        }

        [JsonObject]
        public class AuthCodeInfoModel
        {
            public char CodeInputMaskVarSimvol { get; set; }
            public string CodeInputMask { get; set; }
            public Dictionary<string, string> ActivityIndicator_Properties { get; set; }
            public Dictionary<string, string> Stack_CodeProperties { get; set; }
            public Dictionary<string, string> Label_TitleProperties { get; set; }
            public Dictionary<string, string> Entry_AuthCodeProperties { get; set; }
        }

        [JsonObject]
        public class AuthHandler
        {
            /// <summary>
            /// Sent back to the server as the type of the auth request made for this handler.
            /// </summary>
            public int Type { get; set; }
            public UniversalItemStack UniversalItemStack_Info { get; set; }
            public Dictionary<string, string> Stack_ContainerProperties { get; set; }
            public Dictionary<string, string> Bounder_Properties { get; set; }
            public ActionInfo_Modelnfo ActionInfo { get; set; }
            public class ActionInfo_Modelnfo
            {
                /// <summary>
                /// When false, ActionViewBind hides both labels, so the handler shows no action at
                /// all.
                /// </summary>
                public bool IsEnable { get; set; } = false;
                public Dictionary<string, string> Label_TimeWaitProperties { get; set; }
                /// <summary>
                /// Countdown length before the action becomes available; zero or negative shows the
                /// action immediately.
                /// </summary>
                public TimeSpan TimeWait { get; set; } = TimeSpan.Zero;
                public Dictionary<string, string> Label_ActionProperties { get; set; }
                public Dictionary<string, string> ActivityIndicator_Properties { get; set; }
                public bool ConfirmEnable { get; set; }
                public ConfirmPopupPage.RouterPageModel Confirm_RouterPageModel { get; set; }

                /// <summary>
                /// Applies the action style and toggles the two labels: only the countdown label is
                /// visible while the wait runs, then only the action label. Visibility changes go
                /// through Change, which posts to the main thread because the countdown calls it
                /// from a background task.
                /// </summary>
                public void ActionViewBind(Label labelTimer, Label actionButton)
                {
                    if (!IsEnable)
                    {
                        labelTimer.IsVisible = false;
                        actionButton.IsVisible = false;
                        return;
                    }

                    actionButton.PropertySet(Label_ActionProperties);
                    var timeWait = TimeWait;
                    if (timeWait <= TimeSpan.Zero)
                    {
                        Change(false);

                        return;
                    }

                    labelTimer.PropertySet(Label_TimeWaitProperties);
                    Change(true);
                    // The countdown label text set from Label_TimeWaitProperties is kept as a
                    // prefix, and the remaining time is appended to it on every tick.
                    var title = labelTimer.Text;
                    Task.Factory.StartNew(() =>
                    {
                        // The remaining time is reduced before it is shown: with TimeWait of 3
                        // seconds the label shows 00:02, then 00:01, then the value reaches zero,
                        // the loop breaks and the action label appears.
                        while (timeWait >= TimeSpan.Zero)
                        {
                            timeWait = timeWait.Add(new TimeSpan(0, 0, -1));
                            if (timeWait <= TimeSpan.Zero) break;

                            // A DateTime on today's date is built only to format the hours,
                            // minutes and seconds of the remaining time.
                            DateTime date = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, timeWait.Hours, timeWait.Minutes, timeWait.Seconds);
                            string display = string.Empty;
                            // One day or more shows whole days plus full time, e.g. 1 day 2 h 3
                            // min 4 s becomes "1дн. 02:03:04"; under a day the hours part appears
                            // only from one hour up, so 45 min 10 s becomes "45:10".
                            if (timeWait.TotalDays >= 1)
                            {
                                display = string.Format("{0}дн. {1}", (int)timeWait.TotalDays, date.ToString("HH:mm:ss"));
                            }
                            else
                            {
                                display = date.ToString((timeWait.TotalHours >= 1 ? "HH:" : string.Empty) + "mm:ss");
                            }

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                labelTimer.Text = title + " " + display;
                            });
                            // Blocks the background task for one second between ticks; the UI
                            // thread is not held.
                            Thread.Sleep(1000);
                        }

                        // Runs once the countdown ends, swapping the timer label out for the
                        // action label.
                        Change(false);
                    });

                    void Change(bool on)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            labelTimer.IsVisible = on;
                            actionButton.IsVisible = !on;
                        });
                    };
                }
            }
        }
    }
}
