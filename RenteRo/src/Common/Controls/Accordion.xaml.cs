/*
 * Shows a header that collapses or expands its content: tapping the header grid flips a boolean
 * collapsed state, and CollapsStateSet applies it by rotating the header image, fading the content
 * and toggling framecontent visibility. CollapsStateGet resolves that state from a static
 * dictionary keyed by Prefix first, then a per-instance value, then the Collaps default. Both
 * constructors apply the resolved state right after InitializeComponent, set a Settings object as
 * BindingContext and call Load to attach the tap handler.
 */
using Xamarin.Forms;
using System.Collections.Generic;

namespace RenteRo.Views.Common.Controls
{
    public partial class Accordion : ContentView
    {
        /// <summary>
        /// Static and created lazily, so accordions built with the same Prefix share one collapsed
        /// state, and a state set by one instance is picked up by a later instance with that key.
        /// </summary>
        private static Dictionary<string, bool> _CollapsStateCollection;
        /// <summary>
        /// Returns true for collapsed. Without a Prefix only the instance value or the Collaps
        /// default is read; with one, a stored dictionary entry wins over both.
        /// </summary>
        private bool CollapsStateGet()
        {

            if (string.IsNullOrWhiteSpace(Prefix))
            {
                if (!_CollapsStateVar.HasValue)
                    return Collaps == State.Collaps;

                return _CollapsStateVar.Value;
            }

            if (_CollapsStateCollection == null)
                _CollapsStateCollection = new Dictionary<string, bool>();

            if (_CollapsStateCollection.ContainsKey(Prefix))
                return _CollapsStateCollection[Prefix];

            if (!_CollapsStateVar.HasValue)
                return Collaps == State.Collaps;
            return _CollapsStateVar.Value;
        }
        private bool? _CollapsStateVar = null;

        public void CollapsStateSet(bool state)
        {
            // Collapsed (true) rotates the icon back to 0 degrees and fades the content out;
            // expanded rotates it to 90 and fades in. framecontent visibility changes at once,
            // without waiting for the fade.
            void animation()
            {
                if (!state)
                {
                    accordionImage.RotateTo(90, 180, Easing.Linear);
                    accordionContent.FadeTo(1, 400, Easing.SpringIn);
                }
                else
                {
                    accordionImage.RotateTo(0, 180, Easing.Linear);
                    accordionContent.FadeTo(0, 400, Easing.SpringOut);
                }

                framecontent.IsVisible = !state;
            }

            if (string.IsNullOrWhiteSpace(Prefix))
            {
                _CollapsStateVar = state;
                animation();
                return;
            }


            if (_CollapsStateCollection == null)
                _CollapsStateCollection = new Dictionary<string, bool>();

            // Indexer assignment adds or overwrites the entry, so repeated toggles never fail on
            // an existing key.
            _CollapsStateCollection[Prefix] = state;
            animation();
        }

        string Prefix;

        public Accordion()
        {
            InitializeComponent();
            // Collaps is unassigned here and holds its default State.Collaps (0), so this
            // accordion starts collapsed unless an instance value exists.
            this.CollapsStateSet(CollapsStateGet());

            this.BindingContext = new Settings
            {
                HeaderBgColor = Color.FromHex("#767676"),
                HeaderTextColor = Color.White,
                HeaderIcon = "right.png"
            };
            Load();
        }

        public Accordion(string prefix, State defaultState, Dictionary<string, string> accordionProperies = null)
        {
            // The prefix is joined with the current API Id, or 0 when there is none: prefix "info"
            // with Id 7 gives "info_7". A blank prefix leaves Prefix null and the state per
            // instance.
            if (!string.IsNullOrWhiteSpace(prefix))
                Prefix = $"{prefix}_{API.Current?.Id ?? 0}";
            InitializeComponent();

            var bindingContext = new Settings
            {
                HeaderBgColor = Color.FromHex("#767676"),
                HeaderTextColor = Color.White,
                HeaderIcon = "right.png"
            };

            // Keys are matched against the Settings property names; colour values go through
            // Color.FromHex, and a blank HeaderIcon value falls back to "right.png".
            if (accordionProperies != null)
            {
                if (accordionProperies.ContainsKey(nameof(bindingContext.HeaderBgColor)))
                    bindingContext.HeaderBgColor = Color.FromHex(accordionProperies[nameof(bindingContext.HeaderBgColor)]);

                if (accordionProperies.ContainsKey(nameof(bindingContext.HeaderTextColor)))
                    bindingContext.HeaderTextColor = Color.FromHex(accordionProperies[nameof(bindingContext.HeaderTextColor)]);

                if (accordionProperies.ContainsKey(nameof(bindingContext.HeaderIcon)))
                    bindingContext.HeaderIcon = string.IsNullOrWhiteSpace(accordionProperies[nameof(bindingContext.HeaderIcon)])
                        ? "right.png"
                        : accordionProperies[nameof(bindingContext.HeaderIcon)];
            }


            // Collaps must be assigned before CollapsStateGet so the requested default applies
            // when no stored or instance state exists.
            Collaps = defaultState;
            this.CollapsStateSet(CollapsStateGet());
            this.BindingContext = bindingContext;
            Load();
        }

        void Load()
        {
            // Clearing first keeps a repeated Load from attaching a second handler that would
            // toggle twice per tap.
            accordionGrid.GestureRecognizers.Clear();
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) => AccordionTapped();
            accordionGrid.GestureRecognizers.Add(tapGestureRecognizer);
        }

        #region AccordionProperty
        public enum State
        {
            Collaps = 0,
            Expand = 1
        }

        public State Collaps { get; set; }
        public string Title
        {
            get => accordionTitleLabel.Text;
            set => accordionTitleLabel.Text = value;
        }
        public Style TitleStyle
        {
            get => accordionTitleLabel.Style;
            set => accordionTitleLabel.Style = value;
        }
        public Color HeadBackgroundColor
        {
            get => frameHead.BackgroundColor;
            set => frameHead.BackgroundColor = value;
        }
        public Color HeadTextColor
        {
            get => accordionTitleLabel.TextColor;
            set => accordionTitleLabel.TextColor = value;
        }

        public ImageSource HeadIcon
        {
            get => accordionImage.Source;
            set => accordionImage.Source = value;
        }

        public StackLayout StackLayoutHead { get => stackLayoutHead; }
        public ScrollView ScrollViewContainer { get; set; } = null;


        #endregion

        /// <summary>
        /// Toggles the state, then, only if the accordion is now expanded and a ScrollViewContainer
        /// was given, scrolls with animation so the header sits at the top.
        /// </summary>
        private async void AccordionTapped()
        {
            CollapsStateSet(!CollapsStateGet());

            if (!CollapsStateGet())
                if (ScrollViewContainer != null)
                    await ScrollViewContainer.ScrollToAsync(frameHead, ScrollToPosition.Start, true);
        }

        public StackLayout AccordionContent { get => accordionContent; }

        private class Settings
        {
            public Color HeaderBgColor { get; set; }
            public Color HeaderTextColor { get; set; }
            public string HeaderIcon { get; set; }

        }
    }
}
