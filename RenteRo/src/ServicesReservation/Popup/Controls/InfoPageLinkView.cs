/*
 * Loads the links for the popup's Instance and shows each one as a Frame inside a stack, with a
 * running activity indicator showing first. Update requests a Link list keyed by the Instance's Id
 * and Type, and HTTP.REQUEST passes the result to _render. An error string hides the indicator and
 * goes to ErrorAction with ParentPage. Set Instance and ParentPage before calling Update.
 */
namespace RenteRo.Views.ServicesReservation.Popup.Controls {
    using System.Reflection;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Views\\ServicesReservation\\Popup\\Controls\\InfoPageLinkView.xaml")]
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public class InfoPageLinkView : global::Xamarin.Forms.ContentView {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.StackLayout stack;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.ActivityIndicator activityIndicator;
        
        public IPopupInfo Instance { get; set; }
        
        public global::Xamarin.Forms.Page ParentPage { get; set; }
        
        public global::System.Collections.Generic.List<string> ImageLinkBuffer { get; set; }
        
        public InfoPageLinkView() {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// This is async void, so the caller cannot await it or see its exceptions. A null Instance
        /// throws when the request data is built.
        /// </summary>
        public async void Update() {
            System.Tuple<string, int, string> data = new System.Tuple<string, int, string>("InfoPage.Controls.Link", this.Instance.Id, this.Instance.Type);
            string error = await HTTP.REQUEST<System.Collections.Generic.List<RenteRo.Views.Common.Models.Link>>("Model", data, this._render, true);
            if (error != null)
                Device.BeginInvokeOnMainThread(() => { this.activityIndicator.IsVisible = false; RenteRo.Views.Common.Methods.ErrorAction(error, this.ParentPage); });
        }
        
        private void _render(System.Collections.Generic.List<RenteRo.Views.Common.Models.Link> links, bool cache, string key) {
            // Clearing the stack also removes the activity indicator, which InitializeComponent
            // put there, so a successful render replaces the spinner with the links.
            this.stack.Children.Clear();
            RenteRo.Views.Common.Models.Link.Settings settings = new RenteRo.Views.Common.Models.Link.Settings();
            settings.SeparatorVisible = true;
            // If the caller gave no buffer, this render uses a new empty list that is not kept.
            settings.ImageLinkBuffer = this.ImageLinkBuffer == null ? new System.Collections.Generic.List<string>() : this.ImageLinkBuffer;
            foreach (RenteRo.Views.Common.Models.Link link in links) {
                // Controls are built on the callback's thread. Each add is posted to the main
                // thread, so the stack's children change there in link order.
                Frame control = link.Control<Frame>(this.ParentPage, settings);
                Device.BeginInvokeOnMainThread(() => {
                    this.stack.Children.Add(control);
                });
            }
        }
        
        /// <summary>
        /// Loads the XAML at runtime when a resource loader or XAML file provider supplies it.
        /// Otherwise it builds the compiled tree: a stack with zero margin and padding holding a
        /// running activity indicator, with both registered by name.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            if (global::Xamarin.Forms.Internals.ResourceLoader.IsEnabled && global::Xamarin.Forms.Internals.ResourceLoader.CanProvideContentFor(new global::Xamarin.Forms.Internals.ResourceLoader.ResourceLoadingQuery { AssemblyName = typeof(InfoPageLinkView).GetTypeInfo().Assembly.GetName(), ResourcePath = "Views/ServicesReservation/Popup/Controls/InfoPageLinkView.xaml", Instance = this})) {
                this.__InitComponentRuntime();
                return;
            }
            if (global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider != null) {
                if ((global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider(this.GetType()) != null)) {
                    this.__InitComponentRuntime();
                    return;
                }
            }
            global::Xamarin.Forms.ActivityIndicator __ActivityIndicator;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__ActivityIndicator = new global::Xamarin.Forms.ActivityIndicator(), new global::System.Uri("Views\\ServicesReservation\\Popup\\Controls\\InfoPageLinkView.xaml" + ";assembly=" + "RenteRo", global::System.UriKind.RelativeOrAbsolute), 10, 14);
            global::Xamarin.Forms.StackLayout __StackLayout;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__StackLayout = new global::Xamarin.Forms.StackLayout(), new global::System.Uri("Views\\ServicesReservation\\Popup\\Controls\\InfoPageLinkView.xaml" + ";assembly=" + "RenteRo", global::System.UriKind.RelativeOrAbsolute), 9, 10);
            RenteRo.Views.ServicesReservation.Popup.Controls.InfoPageLinkView __ContentView = this;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__ContentView, new global::System.Uri("Views\\ServicesReservation\\Popup\\Controls\\InfoPageLinkView.xaml" + ";assembly=" + "RenteRo", global::System.UriKind.RelativeOrAbsolute), 2, 2);
            global::Xamarin.Forms.Internals.INameScope nameScope = global::Xamarin.Forms.Internals.NameScope.GetNameScope(__ContentView);
            if (nameScope == null) {
                nameScope = new global::Xamarin.Forms.Internals.NameScope();
            }
            global::Xamarin.Forms.Internals.NameScope.SetNameScope(__ContentView, nameScope);
            nameScope.RegisterName("stack", __StackLayout);
            if (__StackLayout.StyleId == null) {
                __StackLayout.StyleId = "stack";
            }
            nameScope.RegisterName("activityIndicator", __ActivityIndicator);
            if (__ActivityIndicator.StyleId == null) {
                __ActivityIndicator.StyleId = "activityIndicator";
            }
            this.stack = __StackLayout;
            this.activityIndicator = __ActivityIndicator;
            __StackLayout.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(0));
            __StackLayout.SetValue(global::Xamarin.Forms.Layout.PaddingProperty, new global::Xamarin.Forms.Thickness(0));
            __ActivityIndicator.SetValue(global::Xamarin.Forms.ActivityIndicator.IsRunningProperty, true);
            __StackLayout.Children.Add(__ActivityIndicator);
            __ContentView.Content = __StackLayout;
        }
        
        private void __InitComponentRuntime() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(InfoPageLinkView));
            this.stack = this.FindByName<global::Xamarin.Forms.StackLayout>("stack");
            this.activityIndicator = this.FindByName<global::Xamarin.Forms.ActivityIndicator>("activityIndicator");
        }
    }
}
