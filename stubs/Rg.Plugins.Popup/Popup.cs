// Stand-in for the Rg.Plugins.Popup package (not served here): popup pages kept on a real stack over the current page.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        /// <summary>
        /// Init does nothing here, whereas Rg.Plugins.Popup needs it to set up its platform side
        /// before any popup can be shown.
        /// </summary>
        public static void Init(object context) { }

        // Back button: closes the top popup if one is shown (unless it handles back itself), else runs the platform's back.
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var top = Services.PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (top == null) { backPressedHandler?.Invoke(); return false; }
            if (!top.SendBackButtonPressed()) Services.PopupNavigation.Instance.RemovePageAsync(top);
            return true;
        }
    }
}

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions { Center, Left, Right, Top, Bottom }
}

namespace Rg.Plugins.Popup.Animations
{
    public interface IPopupAnimation { }

    public class ScaleAnimation : IPopupAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; }
        public double ScaleOut { get; set; }
        public uint DurationIn { get; set; }
        public uint DurationOut { get; set; }
        public Easing EasingIn { get; set; }
        public Easing EasingOut { get; set; }
        public bool HasBackgroundAnimation { get; set; }
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public Animations.IPopupAnimation Animation { get; set; }

        // A popup is not on the navigation stack: by default back closes it (Popup.SendBackPressed), not a page.
        protected override bool OnBackButtonPressed() => false;
    }
}

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
        public static PopupNavigation Instance { get; } = new PopupNavigation();

        readonly List<PopupPage> stack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack => stack;

        /// <summary>
        /// The animate flag and the page's Animation are ignored here and the page appears at once,
        /// whereas Rg.Plugins.Popup plays the animation before the task completes.
        /// </summary>
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            stack.Add(page);
            page.Parent = Application.Current;
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true) => stack.Count == 0 ? Task.CompletedTask : RemovePageAsync(stack[stack.Count - 1], animate);

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (stack.Remove(page))
            {
                page.SendDisappearing();
                page.Parent = null;
            }
            return Task.CompletedTask;
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtensions
    {
        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true) => Services.PopupNavigation.Instance.PushAsync(page, animate);

        public static Task PopPopupAsync(this INavigation navigation, bool animate = true) => Services.PopupNavigation.Instance.PopAsync(animate);
    }
}
