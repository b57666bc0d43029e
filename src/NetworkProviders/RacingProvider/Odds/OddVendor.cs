using System.Runtime.Serialization;
using Newtonsoft.Json;
using UnityEngine;

namespace Briteto.VELNETIX
{
    public class OddVendor
    {
		private Sprite vendorLogo;

		public int Id { get; private set; }
		public string Name { get; private set; }
        public bool IsFixedOdds { get; private set; }
        public int DisplayOrder { get; private set; }
        public bool? Display { get; private set; }
        public int BgHexColor { get; private set; }

		public OddVendor(string name, int id, bool isFixedOdds, int displayOrder, bool? display, int bgHexColor){
			Name = name;
			Id = id;
			IsFixedOdds = isFixedOdds;
			DisplayOrder = displayOrder;
			Display = display;
			BgHexColor = bgHexColor;
		}

		public override string ToString ()
		{
			return "Odds Stream: " + Name + " Id: " + Id;
		}

		/// <summary>
		/// Started using OnDeserialized rather than in the constructor after seeing some oddities downloading bitmaps via DownloadBookmakerLogo().
		/// </summary>
		/// <param name="context"></param>
		[OnDeserialized]
		public void OnDeserialized(StreamingContext context)
		{
			DownloadBookmakerLogo();
		}

		/// <summary>
		/// Refreshes the data stored with this OddVendor class and returns whether or not the data changed.
		/// If the data changes it'll also re-download the bookmaker logo.
		/// </summary>
		/// <param name="oddVendor"></param>
		/// <returns></returns>
		public bool RefreshData(OddVendor oddVendor)
		{
			bool didChange = false;
			if (Id == oddVendor.Id)
			{
				if (Name != oddVendor.Name)
				{
					didChange = true;
					Name = oddVendor.Name;
					vendorLogo = null;
				}
                if (IsFixedOdds != oddVendor.IsFixedOdds)
                {
                    didChange = true;
                    IsFixedOdds = oddVendor.IsFixedOdds;
                }
                if (DisplayOrder != oddVendor.DisplayOrder)
                {
                    didChange = true;
                    DisplayOrder = oddVendor.DisplayOrder;
                }
                if (BgHexColor != oddVendor.BgHexColor)
                {
                    didChange = true;
                    BgHexColor = oddVendor.BgHexColor;
                }
            }
			else
			{
				Debug.LogError("Cannot refresh OddVendor Data, different Ids");
			}
			return didChange;
		}

		/// <summary>
		/// can call back with sprite if it hasn't been downloaded, otherwise can return this sprit as its managed in the class, reducing calls
		/// </summary>
		/// <param name="ImageLoadedCallback"></param>
		public void LoadVendorImage(System.Action<Sprite, OddVendor> ImageLoadedCallback)
		{
			if (vendorLogo != null)
				ImageLoadedCallback(vendorLogo, this);
			else
				DownloadBookmakerLogo(ImageLoadedCallback);
		}

		/// <summary>
		/// downloads this image from server
		/// </summary>
		private void DownloadBookmakerLogo(System.Action<Sprite, OddVendor> ImageLoadedCallback = null)
		{
			//Reset the stored sprite so we do not store the stored sprite on an OddVendor object that has a new name
			//This fixes a bug where the sprite stored might not be the correct one.
			vendorLogo = null;
			Singleton<DatabaseManager>.Instance.RequestBookmakersLogoImage(Name, delegate(string downloadedName, Sprite sprite) 
			{
					//Check the names are the same
				if (string.Equals(downloadedName, Name, System.StringComparison.Ordinal))
				{
					vendorLogo = sprite;
					if (ImageLoadedCallback != null)
						ImageLoadedCallback(sprite, this);
				}
			});
		}
	}
}
