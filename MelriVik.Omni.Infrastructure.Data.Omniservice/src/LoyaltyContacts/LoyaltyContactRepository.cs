/*
 * Sends loyalty contact, published offer and sales entry lookups to the inherited PostData helper.
 * Each method builds an anonymous object from its arguments, pairs it with a fixed operation name
 * and returns PostData's result as the requested type. No state is kept between calls and no
 * argument is checked, so nulls and out-of-range counts pass through unchanged.
 */
using System.Collections.Generic;
using MelriVik.Omni.Domain.DataModel.Base.Retail;
using MelriVik.Omni.Domain.DataModel.Base.SalesEntries;
using MelriVik.Omni.Domain.DataModel.Loyalty.Members;
using MelriVik.Omni.Domain.Services.Loyalty.MemberContacts;
using MelriVik.Omni.Domain.Services.Pos.LoyaltyContacts;
using MelriVik.Omni.Infrastructure.Data.Omniservice.Loyalty.Members;


namespace MelriVik.Omni.Infrastructure.Data.Omniservice.Pos.LoyaltyContacts
{
    public class LoyaltyContactRepository : MemberRepository, ILoyaltyContactRepository, IMemberContactRepository
    {
        public List<MemberContact> ContactSearch(ContactSearchType searchType, string search, int maxNumberOfRowsReturned = 500)
        {
            const string operation = "MemberContactSearch";
            // The row limit defaults to 500 when the caller omits it and is sent as
            // numberOfRowsReturned rather than under the parameter's own name. The operation is
            // MemberContactSearch even though the method is ContactSearch.
            var parms = new { searchType = searchType, search, numberOfRowsReturned = maxNumberOfRowsReturned };
            return PostData<List<MemberContact>>(parms, operation);
        }

        public MemberContact ContactGetByCardId(string cardId, int numberOfTransReturned)
        {
            const string operation = "ContactGetByCardId";
            var parms = new { cardId = cardId, numberOfTransReturned = numberOfTransReturned };
            return PostData<MemberContact>(parms, operation);
        }

        public List<PublishedOffer> GetPublishedOffers(string cardId, string itemId)
        {
            // itemId is sent next to cardId, and neither value is checked for null or blank.
            const string operation = "POSPublishedOffersGetByCardId";
            var parms = new { cardId = cardId, itemId = itemId };
            return PostData<List<PublishedOffer>>(parms, operation);
        }

        public List<SalesEntry> GetSalesEntriesByCardId(string cardId, int maxNumberOfEntries)
        {
            const string operation = "SalesEntriesGetByCardId";
            var parms = new { cardId = cardId, maxNumberOfEntries = maxNumberOfEntries };
            return PostData<List<SalesEntry>>(parms, operation);
        }

        public SalesEntry GetSalesEntryById(string entryId, DocumentIdType type)
        {
            const string operation = "SalesEntryGet";
            var parms = new { entryId = entryId, type = type };
            return PostData<SalesEntry>(parms, operation);
        }     
    }
}
