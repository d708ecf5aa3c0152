// Stand-in for the FFImageLoading.Transformations package (not served here): the shape transformations an image is given.
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    public enum CornerTransformType { TopLeftRounded = 1, TopRightRounded = 2, BottomLeftRounded = 4, BottomRightRounded = 8, AllRounded = 15, TopLeftCut = 16, TopRightCut = 32, BottomLeftCut = 64, BottomRightCut = 128, AllCut = 240 }

    /// <summary>
    /// These transformations only carry a key here and never change the image, whereas
    /// FFImageLoading's transformations reshape the loaded bitmap.
    /// </summary>
    public class CircleTransformation : ITransformation
    {
        public string Key => "Circle";
    }

    public class CornersTransformation : ITransformation
    {
        public CornersTransformation() { }

        public CornersTransformation(double cornersSize, CornerTransformType cornersTransformType)
        {
            TopLeftCornerSize = TopRightCornerSize = BottomLeftCornerSize = BottomRightCornerSize = cornersSize;
            CornersTransformType = cornersTransformType;
        }

        public double TopLeftCornerSize { get; set; }
        public double TopRightCornerSize { get; set; }
        public double BottomLeftCornerSize { get; set; }
        public double BottomRightCornerSize { get; set; }
        public CornerTransformType CornersTransformType { get; set; }

        public string Key => $"Corners {TopLeftCornerSize} {TopRightCornerSize} {BottomLeftCornerSize} {BottomRightCornerSize} {CornersTransformType}";
    }
}
