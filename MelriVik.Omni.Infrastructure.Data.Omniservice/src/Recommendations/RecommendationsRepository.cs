/*
 * Gets recommended item numbers for a user, a store and a set of items. The item ids are joined
 * into one comma-separated string and sent with the user and store ids under RecommendedItemsGet,
 * and only each returned item's itemNo is kept. IsActive asks PostData for RecommendedActive with
 * no arguments and returns its bool.
 */
using System.Collections.Generic;
using MelriVik.Omni.Domain.DataModel.Loyalty.Items;
using MelriVik.Omni.Domain.Services.Pos.Recommendations;
using MelriVik.Omni.Infrastructure.Data.Omniservice.Base;

namespace MelriVik.Omni.Infrastructure.Data.Omniservice.Pos.Recommendations
{
    public class RecommendationsRepository : BaseRepository, IRecommendationsRepository
    {

        public List<string> GetRecommendedItemIDList(string userID, string storeID, List<string> itemIDs)
        {
            string itemIds = string.Empty;
            var recommendedIds = new List<string>();
            // ["A","B"] becomes "A,B". A comma is added only once the string already holds
            // something, so empty entries add nothing. A null itemIDs throws in the foreach.
            foreach (string s in itemIDs)
            {
                if (itemIds != string.Empty)
                {
                    itemIds += ",";
                }
                itemIds += s;
            }

            // An empty list, or one holding only empty strings, returns an empty list without
            // calling PostData.
            if (itemIds == string.Empty)
            {
                return recommendedIds;
            }

            const string operation = "RecommendedItemsGet";
            var parms = new { userId = userID, storeId = storeID, itemIds = itemIds };
            var recItems = PostData<List<RecommendedItem>>(parms, operation);
            foreach (RecommendedItem item in recItems)
            {
                recommendedIds.Add(item.itemNo);
            }

            return recommendedIds;
        }


        public bool IsActive()
        {
            const string operation = "RecommendedActive";
            var parms = new { };
            return PostData<bool>(parms, operation);
        }
    }
}
