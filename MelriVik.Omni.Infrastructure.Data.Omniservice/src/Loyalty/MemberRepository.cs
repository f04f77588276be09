using MelriVik.Omni.Infrastructure.Data.Omniservice.Base;

namespace MelriVik.Omni.Infrastructure.Data.Omniservice.Loyalty.Members
{
    /// <summary>
    /// The member data access that the POS's loyalty lookups share.
    /// </summary>
    public class MemberRepository : BaseRepository
    {
    }
}
