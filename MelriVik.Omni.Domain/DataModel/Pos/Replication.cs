/*
 * Declares the record types the POS pulls from the service table by table, each paired with a
 * response class. Every response class closes ReplResponse<T> over its record and adds nothing.
 * Each page therefore has LastKey, MaxKey, RecordsRemaining and a Records list that starts empty.
 * Several records have no Id property and are told apart only by a combination of their fields.
 */
using System;
using MelriVik.Omni.Domain.DataModel.Base.Replication;

namespace MelriVik.Omni.Domain.DataModel.Pos.Replication
{
    // The replicated records: each carries its key first, then the fields its name implies.
    public class ReplItem
    {
        public string Id { get; set; }
        public string Description { get; set; }
        public string BaseUnitOfMeasure { get; set; }
    }
    /// <summary>
    /// Paging example: a 250-record table read 100 at a time gives RecordsRemaining 150, then 50,
    /// then 0 on the page that ends the table.
    /// </summary>
    public class ReplItemResponse : ReplResponse<ReplItem> { }

    public class ReplItemUnitOfMeasure
    {
        public string ItemId { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// A decimal, so fractional quantities are held exactly, without binary rounding.
        /// </summary>
        public decimal QtyPerUnitOfMeasure { get; set; }
    }
    public class ReplItemUnitOfMeasureResponse : ReplResponse<ReplItemUnitOfMeasure> { }

    public class ReplBarcode
    {
        public string Id { get; set; }
        public string ItemId { get; set; }
        public string UnitOfMeasure { get; set; }
    }
    public class ReplBarcodeResponse : ReplResponse<ReplBarcode> { }

    public class ReplBarcodeMask
    {
        public string Id { get; set; }
        /// <summary>
        /// Mask is a plain string. ReplBarcodeMaskSegment records point back to it through MaskId
        /// and give each segment's Length.
        /// </summary>
        public string Mask { get; set; }
    }
    public class ReplBarcodeMaskResponse : ReplResponse<ReplBarcodeMask> { }

    public class ReplBarcodeMaskSegment
    {
        public string Id { get; set; }
        public string MaskId { get; set; }
        public int Length { get; set; }
    }
    public class ReplBarcodeMaskSegmentResponse : ReplResponse<ReplBarcodeMaskSegment> { }

    public class ReplExtendedVariantValue
    {
        public string ItemId { get; set; }
        public string Dimension { get; set; }
        public string Value { get; set; }
    }
    /// <summary>
    /// Plural in the name, unlike the singular ReplExtendedVariantValue it pages;
    /// ReplSystemSettingsResponse follows the same pattern.
    /// </summary>
    public class ReplExtendedVariantValuesResponse : ReplResponse<ReplExtendedVariantValue> { }

    public class ReplItemCategory
    {
        public string Id { get; set; }
        public string Description { get; set; }
    }
    public class ReplItemCategoryResponse : ReplResponse<ReplItemCategory> { }

    public class ReplProductGroup
    {
        public string Id { get; set; }
        public string ItemCategoryId { get; set; }
        public string Description { get; set; }
    }
    public class ReplProductGroupResponse : ReplResponse<ReplProductGroup> { }

    public class ReplStaff
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string StoreId { get; set; }
    }
    public class ReplStaffResponse : ReplResponse<ReplStaff> { }

    public class ReplStaffPermission
    {
        /// <summary>
        /// No Id, and Permission is a single string, so a staff member with several permissions
        /// needs several records told apart by this pair of fields.
        /// </summary>
        public string StaffId { get; set; }
        public string Permission { get; set; }
    }
    public class ReplStaffPermissionResponse : ReplResponse<ReplStaffPermission> { }

    public class ReplSystemSetting
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
    public class ReplSystemSettingsResponse : ReplResponse<ReplSystemSetting> { }

    public class ReplUnitOfMeasure
    {
        public string Id { get; set; }
        public string Description { get; set; }
    }
    public class ReplUnitOfMeasureResponse : ReplResponse<ReplUnitOfMeasure> { }

    public class ReplItemVariantRegistration
    {
        public string ItemId { get; set; }
        /// <summary>
        /// No Id: a record is told apart by ItemId with VariantId.
        /// </summary>
        public string VariantId { get; set; }
    }
    public class ReplItemVariantRegistrationResponse : ReplResponse<ReplItemVariantRegistration> { }

    public class ReplPrice
    {
        public string ItemId { get; set; }
        public string UnitOfMeasure { get; set; }
        /// <summary>
        /// No Id: a price is told apart by ItemId with UnitOfMeasure.
        /// </summary>
        public decimal UnitPrice { get; set; }
    }
    public class ReplPriceResponse : ReplResponse<ReplPrice> { }

    public class ReplCurrency
    {
        public string CurrencyCode { get; set; }
        public string Description { get; set; }
    }
    public class ReplCurrencyResponse : ReplResponse<ReplCurrency> { }

    public class ReplCurrencyExchRate
    {
        public string CurrencyCode { get; set; }
        public DateTime StartingDate { get; set; }
        public decimal CurrencyFactor { get; set; }
    }
    public class ReplCurrencyExchRateResponse : ReplResponse<ReplCurrencyExchRate> { }

    public class ReplCustomer
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
    public class ReplCustomerResponse : ReplResponse<ReplCustomer> { }

    public class ReplDiscount
    {
        public string OfferNo { get; set; }
        public string ItemId { get; set; }
        public decimal DiscountValue { get; set; }
    }
    public class ReplDiscountResponse : ReplResponse<ReplDiscount> { }

    public class ReplStore
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
    public class ReplStoreResponse : ReplResponse<ReplStore> { }

    public class ReplTaxSetup
    {
        public string BusinessTaxGroup { get; set; }
        public string ProductTaxGroup { get; set; }
        /// <summary>
        /// Found by the pair of tax groups; the record has no Id of its own.
        /// </summary>
        public decimal TaxPercent { get; set; }
    }
    public class ReplTaxSetupResponse : ReplResponse<ReplTaxSetup> { }

    public class ReplTerminal
    {
        public string Id { get; set; }
        public string StoreId { get; set; }
    }
    public class ReplTerminalResponse : ReplResponse<ReplTerminal> { }

    public class ReplStoreTenderType
    {
        public string StoreId { get; set; }
        /// <summary>
        /// TenderTypeId is a string here, while TenderLine.TenderTypeId and
        /// ShiftRequest.TenderTypeId use the TenderTypeName enum, so matching them needs a
        /// conversion.
        /// </summary>
        public string TenderTypeId { get; set; }
        public string Name { get; set; }
    }
    public class ReplStoreTenderTypeResponse : ReplResponse<ReplStoreTenderType> { }

    public class ReplStoreTenderTypeCurrency
    {
        public string StoreId { get; set; }
        public string TenderTypeId { get; set; }
        /// <summary>
        /// Adds CurrencyCode to the StoreId and TenderTypeId pair of ReplStoreTenderType, with no
        /// Id of its own.
        /// </summary>
        public string CurrencyCode { get; set; }
    }
    public class ReplStoreTenderTypeCurrencyResponse : ReplResponse<ReplStoreTenderTypeCurrency> { }

    public class ReplPlu
    {
        /// <summary>
        /// No Id of its own: ItemId and Description are its only fields.
        /// </summary>
        public string ItemId { get; set; }
        public string Description { get; set; }
    }
    public class ReplPluResponse : ReplResponse<ReplPlu> { }

    public class ReplStaffStoreLink
    {
        /// <summary>
        /// A link record between StaffId and StoreId, apart from the single StoreId that ReplStaff
        /// carries.
        /// </summary>
        public string StaffId { get; set; }
        public string StoreId { get; set; }
    }
    public class ReplStaffStoreLinkResponse : ReplResponse<ReplStaffStoreLink> { }

    public class ReplHierarchy
    {
        public string Id { get; set; }
        public string Description { get; set; }
    }
    public class ReplHierarchyResponse : ReplResponse<ReplHierarchy> { }

    public class ReplHierarchyNode
    {
        public string Id { get; set; }
        /// <summary>
        /// HierarchyId and NodeId chain the three hierarchy records: a node names its hierarchy,
        /// and a leaf names its node and an item.
        /// </summary>
        public string HierarchyId { get; set; }
        public string Description { get; set; }
    }
    public class ReplHierarchyNodeResponse : ReplResponse<ReplHierarchyNode> { }

    public class ReplHierarchyLeaf
    {
        public string Id { get; set; }
        public string NodeId { get; set; }
        public string ItemId { get; set; }
    }
    public class ReplHierarchyLeafResponse : ReplResponse<ReplHierarchyLeaf> { }
}
