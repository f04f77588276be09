/*
 * Describes a customer's sales entries and published offers, each tied to a card id.
 */
using System;

namespace MelriVik.Omni.Domain.DataModel.Base.SalesEntries
{
    /// <summary>
    /// Which kind of document an entry id refers to.
    /// </summary>
    public enum DocumentIdType
    {
        Receipt,
        Order,
    }

    public class SalesEntry
    {
        public string Id { get; set; }
        /// <summary>
        /// Read together with Id, since ILoyaltyContactRepository.GetSalesEntryById takes both the
        /// id and this type.
        /// </summary>
        public DocumentIdType IdType { get; set; }
        public string CardId { get; set; }
        public DateTime Date { get; set; }
        public decimal TotalAmount { get; set; }
    }
}

namespace MelriVik.Omni.Domain.DataModel.Base.Retail
{
    public class PublishedOffer
    {
        public string Id { get; set; }
        public string Description { get; set; }
        public string CardId { get; set; }
        public string ItemId { get; set; }
    }
}
