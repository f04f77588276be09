namespace MelriVik.Omni.Domain.DataModel.Loyalty.Members
{
    public enum ContactSearchType
    {
        CardId,
        ContactNumber,
        Name,
        Email,
        PhoneNumber,
    }

    /// <summary>
    /// A loyalty member; the service looks contacts up by their card id.
    /// </summary>
    public class MemberContact
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
    }
}

namespace MelriVik.Omni.Domain.DataModel.Loyalty.Members.SpecialCase
{
    /// <summary>
    /// Placeholder for a contact the POS has not identified yet.
    /// </summary>
    public class UnknownMemberContact : MemberContact
    {
    }
}

namespace MelriVik.Omni.Domain.DataModel.Loyalty.Items
{
    public class RecommendedItem
    {
        public string itemNo { get; set; }
    }
}
