/*
 * Plain data types shared across the domain: currency and money, image size and Base64 image, and
 * the store, staff, terminal and customer references that carry an id.
 */
namespace MelriVik.Omni.Domain.DataModel.Base.Base
{
    public class Currency
    {
        public string Id { get; set; }
    }

    public class Money
    {
        public decimal Value { get; set; }
        /// <summary>
        /// Not initialized, so a Money built without it has a null Currency.
        /// </summary>
        public Currency Currency { get; set; }
    }

    public class ImageSize
    {
        /// <summary>
        /// The only constructor, so an ImageSize needs both values when it is created.
        /// </summary>
        public ImageSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; set; }
        public int Height { get; set; }
    }

    /// <summary>
    /// An image from the service, Image holding it in Base64.
    /// </summary>
    public class ImageView
    {
        public string Id { get; set; }
        public string Image { get; set; }
    }
}

namespace MelriVik.Omni.Domain.DataModel.Base.Setup
{
    public class Store
    {
        public string Id { get; set; }
    }

    public class Staff
    {
        public string Id { get; set; }
    }

    public class Terminal
    {
        public string Id { get; set; }
        public Store Store { get; set; }
        public Staff Staff { get; set; }
    }
}

namespace MelriVik.Omni.Domain.DataModel.Base.Retail
{
    public class Customer
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
