#pragma warning disable 1591

namespace RenteRo.Droid
{
	/// <summary>
	///  Aapt auto generated resource designer class.
	/// </summary>
	public partial class Resource
	{
		public partial class Color
		{
			static Color()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Color()
			{
			}
		}
	}
}
#pragma warning restore 1591
