/*
 * Shows a list of image sources as a swipeable carousel on a black background, one page per image,
 * opening on the page whose source equals the given one. Tapping any image pops the top modal
 * page.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using RenteRo.Views.Common;

namespace RenteRo.Views.TextContent
{
    public class ImageCarouselPage : CarouselPage
    {
        public ImageCarouselPage(List<string> items, string current)
        {
            Render(items, current);
        }

        void Render(List<string> items, string current)
        {
            var gap = new Thickness(0, Device.RuntimePlatform == Device.iOS
                || Device.RuntimePlatform == Device.Android ? 40 : 0, 0, 0);

            BackgroundColor = Color.Black;
            ContentPage _current = null;
            foreach (var item in items)
            {
                var content = new ContentPage() { Padding = gap };

                var image = new Image() { Source = item };
                image.TapEventAddOrReplace(async () =>
                {
                    await Navigation.PopModalAsync();
                });

                content.Content = image;

                Children.Add(content);
                // Sources are compared by string equality, so with duplicate sources the last
                // match becomes the start page. With no match, CurrentPage is left unchanged.
                if (item == current)
                    _current = content;
            }
            if (_current != null) CurrentPage = _current;
        }
    }
}
