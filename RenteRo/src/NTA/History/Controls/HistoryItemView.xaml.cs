/*
 * Shows one browser history entry as a row. The constructor binds the entry, applies styling,
 * builds the XAML, then appends a second part that loads asynchronously. Tapping the row opens a
 * modal detail page for the entry. Tapping the image spins it and opens a modal info page built
 * from the entry, and rating changes made there are copied back to the entry so this row's
 * bindings refresh.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using RenteRo.Views.Common;
using RenteRo.Views.NTA.History.Models;
using RenteRo.Views.NTA.Models;
using RenteRo.Views.ServicesReservation.Popup;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenteRo.Views.NTA.History.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoryItemView : ContentView
    {

        #region Свойства экрана

        private Page PageParent { get; }

        #endregion Свойства экрана

        #region Создание и инициализация объекта

        /// <summary>
        /// Создание и инициализация объекта
        /// </summary>
        public HistoryItemView(BrowserHistoryModel.Item model, Page page)
        {
            // Stored first because both tap handlers and the appended part navigate through this
            // page.
            PageParent = page;
            BindingContext = model;
            this.StyleSetter();
            InitializeComponent();
            // Must follow InitializeComponent, because stack is created by the XAML.
            stack.Children.Add(new HistoryItemAsyncPartView(model, PageParent));
        }

        #endregion Создание и инициализация объекта

        #region Обработчики событий

        /// <summary>
        /// Обработчик события. Просмотр детальной информации
        /// </summary>
        private async void OnClicked_Detail(object sender, EventArgs e)
        {
            // When Methods.TapTimeout returns true the tap is ignored.
            if (Methods.TapTimeout()) return;

            var model = BindingContext as BrowserHistoryModel.Item;
            await PageParent.Navigation.PushModalAsync(new NavigationPage(new Detail(model)), true);
        }

        /// <summary>
        /// Обработчик события. Просмотр информации об организации
        /// </summary>
        private async void OnTapImage(object sender, EventArgs e)
        {
            if (Methods.TapTimeout()) return;

            var image = (CachedImage) sender;
            await image.AnimationRotate();
            // The entry is read from the tapped image's binding context, not from the view's.
            var model = image.BindingContext as BrowserHistoryModel.Item;
            IPopupInfo modelInfo = new NTAModel
            {
                Type = "NomenclatureToAccounts",
                IMG = model.Icon,
                Title = model.Name,
                Id = (int) model.Id,
                Rating = model.Rating,
                DescriptionFull = new ObservableCollection<Common.Models.TextItem>()
            };
            // The description holds one line: the entry name with an empty value.
            modelInfo.DescriptionFull.Add(new Common.Models.TextItem { Name = model.Name, Value = string.Empty });

            // Any property change on the info model copies Rating.Last back and raises
            // notifications on both the rating and the entry.
            modelInfo.PropertyChanged += (sen, ev) =>
            {
                model.Rating.Last = modelInfo.Rating.Last;
                model.Rating.OnPropertyChanged(nameof(model.Rating.Last));
                model.OnPropertyChanged(nameof(model.Rating));
            };
            await PageParent.Navigation.PushModalAsync(new NavigationPage(new InfoPage(modelInfo)), true);
        }

        #endregion Обработчики событий
    }
}
