/*
 * Fetches images from the back-office service through PostData, each at the size asked for and
 * read into an ImageView. ImagePrinterLogoGetByStoreId gets a store's printer logo, and
 * ImageGetByMediaId gets a media item's image. An error reply throws HttpRequestException.
 */
using MelriVik.Omni.Domain.DataModel.Base.Base;
using MelriVik.Omni.Infrastructure.Data.Omniservice.Base;

namespace MelriVik.Omni.Infrastructure.Data.Omniservice.Pos.Images
{
    public class ImagePosRepository : BaseRepository
    {
        public ImageView ImagePrinterLogoGetByStoreId(string storeId, ImageSize imageSize)
        {
            const string operation = "ImagePrinterLogoGetByStoreId";
            var parms = new { storeId, imageSize };
            return PostData<ImageView>(parms, operation);
        }

        public ImageView ImageGetByMediaId(string id, ImageSize imageSize)
        {
            const string operation = "ImageGetByMediaId";
            var parms = new { id, imageSize };
            return PostData<ImageView>(parms, operation);
        }
    }
}
