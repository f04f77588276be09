/*
 * Requests replication data one entity type at a time through the PostData helper inherited from
 * BaseRepository. Nearly every method packs the same seven values (AppId, AppType, StoreId,
 * BatchSize, FullReplication, LastKey and MaxKey) into an anonymous object and returns PostData's
 * result typed as that entity's response class. Three of them also add TerminalId. The class keeps
 * no fields, so no cursor or batch position survives between calls, and the caller supplies
 * lastKey and maxKey every time. ReplicateSystemSettings sends nothing, and ReplicateTransaction
 * sends a transaction instead of a batch request.
 */
using MelriVik.Omni.Domain.DataModel.Base.Data;
using MelriVik.Omni.Domain.DataModel.Base.Replication;
using MelriVik.Omni.Domain.DataModel.Pos.Replication;
using MelriVik.Omni.Infrastructure.Data.Omniservice.Base;


namespace MelriVik.Omni.Infrastructure.Data.Omniservice.Pos.Replication
{
    public class ReplicationRepository : BaseRepository
    {
        /// <summary>
        /// Example: ReplicateItems("app1", "POS", "S01", 100, false, "A10", "Z99") passes AppId
        /// "app1", AppType "POS", StoreId "S01", BatchSize 100, FullReplication false, LastKey
        /// "A10" and MaxKey "Z99" unchanged. No default, clamp or null check is applied to any of
        /// them.
        /// </summary>
        public ReplItemResponse ReplicateItems(string appId,
                                               string appType,
                                               string storeId,
                                               int batchSize,
                                               bool fullReplication,
                                               string lastKey,
                                               string maxKey)
        {
            const string operation = "ReplicateItems";
            // These PascalCase property names, unlike the camelCase names in the other
            // repositories, are the only field names PostData receives from this object, so
            // renaming one changes what is sent.
            var parms = new { AppId = appId, AppType = appType, StoreId = storeId, BatchSize = batchSize, FullReplication = fullReplication, LastKey=lastKey, MaxKey=maxKey };
            return PostData<ReplItemResponse>(parms, operation);
        }

        /// <summary>
        /// terminalId is the fourth parameter, ahead of batchSize, so a positional call copied from
        /// the seven-parameter methods will not compile. The operation name ReplInvItemUOM does not
        /// match the method name, and it is the string, not the method name, that reaches PostData.
        /// </summary>
        public ReplItemUnitOfMeasureResponse ReplicateItemUnitOfMeasures(string appId,
                                                                    string appType,
                                                                    string storeId,
                                                                    string terminalId,
                                                                    int batchSize,
                                                                    bool fullReplication,
                                                                    string lastKey,
                                                                    string maxKey)
        {
            const string operation = "ReplInvItemUOM";
            var parms = new { AppId = appId, AppType = appType, StoreId = storeId, TerminalId = terminalId, BatchSize = batchSize, FullReplication = fullReplication, LastKey = lastKey, MaxKey = maxKey };
            return PostData<ReplItemUnitOfMeasureResponse>(parms, operation);
        }

        /// <summary>
        /// Same seven-value request as ReplicateItems, with no TerminalId. Only the operation name
        /// and the ReplBarcodeResponse result type differ.
        /// </summary>
        public ReplBarcodeResponse ReplicateBarcodes(string appId,
                                                     string appType,
                                                     string storeId,
                                                     int batchSize,
                                                     bool fullReplication,
                                                     string lastKey,
                                                     string maxKey)
        {
            const string operation = "ReplicateBarcodes";
            var parms = new { AppId = appId, AppType = appType, StoreId = storeId, BatchSize = batchSize, FullReplication = fullReplication, LastKey = lastKey, MaxKey = maxKey };
            return PostData<ReplBarcodeResponse>(parms, operation);
        }

        /// <summary>
        /// Like ReplicateItemUnitOfMeasures, this call is scoped by terminal as well as store. Its
        /// method name and operation name are identical, and both start with ReplInv.
        /// </summary>
        public ReplBarcodeMaskResponse ReplInvBarcodeMasks(string appId,
                                                              string appType,
                                                              string storeId,
                                                              string terminalId,
                                                              int batchSize,
                                                              bool fullReplication,
                                                              string lastKey,
                                                              string maxKey)
        {
            const string operation = "ReplInvBarcodeMasks";
            var parms = new { AppId = appId, AppType = appType, StoreId = storeId, TerminalId = terminalId, BatchSize = batchSize, FullReplication = fullReplication, LastKey = lastKey, MaxKey = maxKey };
            return PostData<ReplBarcodeMaskResponse>(parms, operation);
        }

        /// <summary>
        /// Mask segments are fetched by a separate operation from the masks. Nothing here links the
        /// two calls, so pairing masks with segments, and keeping their keys in step, is left to
        /// the caller.
        /// </summary>
        public ReplBarcodeMaskSegmentResponse ReplInvBarcodeMaskSegments(string appId,
                                                                string appType,
                                                                string storeId,
                                                                string terminalId,
                                                                int batchSize,
                                                                bool fullReplication,
                                                                string lastKey,
                                                                string maxKey)
        {
            const string operation = "ReplInvBarcodeMaskSegments";
            var parms = new { AppId = appId, AppType = appType, StoreId = storeId, TerminalId = terminalId, BatchSize = batchSize, FullReplication = fullReplication, LastKey = lastKey, MaxKey = maxKey };
            return PostData<ReplBarcodeMaskSegmentResponse>(parms, operation);
        }

        /// <summary>
        /// A batchSize of zero or below is not rejected here. It goes into BatchSize as given, and
        /// PostData's typed result is returned directly.
        /// </summary>
        public ReplExtendedVariantValuesResponse ReplicateExtendedVariantValues(string appId,
                                                                                string appType,
                                                                                  string storeId,
                                                                                  int batchSize,
                                                                                  bool fullReplication,
                                                                                  string lastKey,
                                                                                  string maxKey)
        {
            const string operation = "ReplicateExtendedVariantValues";
            var parms = new { AppId = appId, AppType = appType, StoreId = storeId, BatchSize = batchSize, FullReplication = fullReplication, LastKey = lastKey, MaxKey = maxKey };
            return PostData<ReplExtendedVariantValuesResponse>(parms, operation);
        }

        /// <summary>
        /// lastKey and maxKey are copied to LastKey and MaxKey verbatim. To move through several
        /// batches the caller must pass a new lastKey on each call, because this method remembers
        /// nothing from the previous one.
        /// </summary>
        public ReplItemCategoryResponse ReplicateItemCategories(string appId,
                                                                string appType,
                                                                      string storeId,
                                                                      int batchSize,
                                                                      bool fullReplication,
                                                                      string lastKey,
                                                                      string maxKey)
        {
            const string operation = "ReplicateItemCategories";
            var parms = new { AppId = appId, AppType = appType, StoreId = storeId, BatchSize = batchSize, FullReplication = fullReplication, LastKey = lastKey,MaxKey=maxKey };
            return PostData<ReplItemCategoryResponse>(parms, operation);
        }

        /// <summary>
        /// Identical in shape to ReplicateItemCategories, so the same argument values can be passed
        /// to both. Only the operation name and the typed response differ.
        /// </summary>
        public ReplProductGroupResponse ReplicateProductGroups(string appId,
                                                               string appType,
                                                                    string storeId,
                                                                    int batchSize,
                                                                    bool fullReplication,
                                                                    string lastKey,
                                                                      string maxKey)
        {
            const string operation = "ReplicateProductGroups";
            var parms = new { AppId = appId, AppType = appType, StoreId = storeId, BatchSize = batchSize, FullReplication = fullReplication, LastKey = lastKey, MaxKey = maxKey };
            return PostData<ReplProductGroupResponse>(parms, operation);
        }

        /// <summary>
        /// Staff, staff permissions and staff store links are three separate operations. Each call
        /// carries its own lastKey and maxKey, and none of them reads another's results.
        /// </summary>
        public ReplStaffResponse ReplicateStaff(string appId,
                                                string appType,
                                                      string storeId,
                                                      int batchSize,
                                                      bool fullReplication,
                                                      string lastKey,
                                                      string maxKey)
        {
            const string operation = "ReplicateStaff";
            var parms = new { AppId = appId, AppType = appType, StoreId = storeId, BatchSize = batchSize, FullReplication = fullReplication, LastKey = lastKey, MaxKey = maxKey };
            return PostData<ReplStaffResponse>(parms, operation);
        }

        /// <summary>
        /// There is no try/catch in this or any other method here, so an exception thrown inside
        /// PostData reaches the caller unchanged.
        /// </summary>
        public ReplStaffPermissionResponse ReplicateStaffPermission(string appId,
                                                                    string appType,
                                                                    string storeId,
                                                                    int batchSize,
                                                                    bool fullReplication,
                                                                    string lastKey,
                                                                    string maxKey)
        {
            const string operation = "ReplicateStaffPermission";
            var parms = new { AppId = appId, AppType = appType, StoreId = storeId, BatchSize = batchSize, FullReplication = fullReplication, LastKey = lastKey, MaxKey = maxKey };
            return PostData<ReplStaffPermissionResponse>(parms, operation);
        }

        /// <summary>
        /// Sends an empty anonymous object, so settings are requested with no app, store or batch
        /// scoping. With no lastKey to advance, the method takes no arguments at all.
        /// </summary>
        public ReplSystemSettingsResponse ReplicateSystemSettings()
        {
            const string operation = "ReplicateSystemSettings";
            var parms = new { };
            return PostData<ReplSystemSettingsResponse>(parms, operation);
        }

        /// <summary>
        /// Unlike ReplicateItemUnitOfMeasures, this call takes no terminalId, and its operation
        /// name matches the method name.
        /// </summary>
        public ReplUnitOfMeasureResponse ReplicateUnitOfMeasure(
                                                                string appId,
                                                                string appType,
                                                string storeId,
                                                int batchSize,
                                                bool fullReplication,
                                                string lastKey,
                                                string maxKey)
        {
            const string operation = "ReplicateUnitOfMeasure";
            var parms = new { AppId = appId, AppType = appType, StoreId = storeId, BatchSize = batchSize, FullReplication = fullReplication, LastKey = lastKey, MaxKey = maxKey };
            return PostData<ReplUnitOfMeasureResponse>(parms, operation);
        }

        /// <summary>
        /// fullReplication is copied into FullReplication without changing any other value, so the
        /// same lastKey and maxKey are sent whichever way the flag is set.
        /// </summary>
        public ReplItemVariantRegistrationResponse ReplicateItemVariantRegistration(string appId,
                                                                       string appType,
                                                                       string storeId,
                                                                       int batchSize,
                                                                       bool fullReplication,
                                                                       string lastKey,
                                                                       string maxKey)
        {
            const string operation = "ReplicateItemVariantRegistration";
            var parms = new { AppId = appId, AppType = appType, StoreId = storeId, BatchSize = batchSize, FullReplication = fullReplication, LastKey = lastKey, MaxKey = maxKey };
            return PostData<ReplItemVariantRegistrationResponse>(parms, operation);
        }

        /// <summary>
        /// Nothing here converts, rounds or filters prices; PostData's ReplPriceResponse is
        /// returned directly.
        /// </summary>
        public ReplPriceResponse ReplicatePrice(string appId,
                                                string appType,
                                                string storeId,
                                                int batchSize,
                                                bool fullReplication,
                                                string lastKey,
                                                string maxKey)
        {
            const string operation = "ReplicatePrice";
            var parms = new { AppId = appId, AppType = appType, StoreId = storeId, BatchSize = batchSize, FullReplication = fullReplication, LastKey = lastKey, MaxKey = maxKey };
            return PostData<ReplPriceResponse>(parms, operation);
        }

        /// <summary>
        /// Currencies and their exchange rates come from two separate operations with the same
        /// seven arguments, and calling one does not trigger the other.
        /// </summary>
        public ReplCurrencyResponse ReplicateCurrency(string appId,
                                                      string appType,
                                                      string storeId,
                                                      int batchSize,
                                                      bool fullReplication,
                                                      string lastKey,
                                                      string maxKey)
        {
            const string operation = "ReplicateCurrency";
            var parms = new { AppId = appId, AppType = appType, StoreId = storeId, BatchSize = batchSize, FullReplication = fullReplication, LastKey = lastKey, MaxKey = maxKey };
            return PostData<ReplCurrencyResponse>(parms, operation);
        }

        /// <summary>
        /// No currency code is among the arguments, so this request differs from ReplicateCurrency
        /// only in operation name and response type.
        /// </summary>
        public ReplCurrencyExchRateResponse ReplicateCurrencyExchRate(string appId,
                                                                      string appType,
                                                                      string storeId,
                                                                      int batchSize,
                                                                      bool fullReplication,
                                                                      string lastKey,
                                                                      string maxKey)
        {
            const string operation = "ReplicateCurrencyExchRate";
            var parms = new { AppId = appId, AppType = appType, StoreId = storeId, BatchSize = batchSize, FullReplication = fullReplication, LastKey = lastKey, MaxKey = maxKey };
            return PostData<ReplCurrencyExchRateResponse>(parms, operation);
        }

        /// <summary>
        /// Customers are requested with a storeId like every other batch here. The method adds no
        /// customer filter of its own.
        /// </summary>
        public ReplCustomerResponse ReplicateCustomer(string appId,
                                                      string appType,
                                                      string storeId,
                                                      int batchSize,
                                                      bool fullReplication,
                                                      string lastKey,
                                                      string maxKey)
        {
            const string operation = "ReplicateCustomer";
            var parms = new { AppId = appId, AppType = appType, StoreId = storeId, BatchSize = batchSize, FullReplication = fullReplication, LastKey = lastKey, MaxKey = maxKey };
            return PostData<ReplCustomerResponse>(parms, operation);
        }

        /// <summary>
        /// Despite the plural method name, one call sends one request and returns one
        /// ReplDiscountResponse, following the same pattern as the other entities.
        /// </summary>
        public ReplDiscountResponse ReplicateDiscounts(string appId,
                                                      string appType,
                                                      string storeId,
                                                      int batchSize,
                                                      bool fullReplication,
                                                      string lastKey,
                                                      string maxKey)
        {
            const string operation = "ReplicateDiscounts";
            var parms = new { AppId = appId, AppType = appType, StoreId = storeId, BatchSize = batchSize, FullReplication = fullReplication, LastKey = lastKey, MaxKey = maxKey };
            return PostData<ReplDiscountResponse>(parms, operation);
        }
       
        /// <summary>
        /// Declared on one line, but it takes the same seven parameters in the same order as the
        /// multi-line methods, so callers pass arguments the same way.
        /// </summary>
        public ReplStoreResponse ReplicateStores(string appId, string appType, string storeId, int batchSize, bool fullReplication, string lastKey, string maxKey)
        {
            const string operation = "ReplicateStores";
            var parms = new { AppId = appId, AppType = appType, StoreId = storeId, BatchSize = batchSize, FullReplication = fullReplication, LastKey = lastKey, MaxKey = maxKey };
            return PostData<ReplStoreResponse>(parms, operation);
        }

        /// <summary>
        /// Tax setup is requested per store like the other batched entities. The method adds no
        /// tax-specific argument.
        /// </summary>
        public ReplTaxSetupResponse ReplicateTaxSetup(string appId,
                                                      string appType,
                                                      string storeId,
                                                      int batchSize,
                                                      bool fullReplication,
                                                      string lastKey,
                                                      string maxKey)
        {
            const string operation = "ReplicateTaxSetup";
            var parms = new { AppId = appId, AppType = appType, StoreId = storeId, BatchSize = batchSize, FullReplication = fullReplication, LastKey = lastKey, MaxKey = maxKey };
            return PostData<ReplTaxSetupResponse>(parms, operation);
        }

        /// <summary>
        /// Terminals are requested with storeId but no terminalId, unlike the three terminal-scoped
        /// calls above.
        /// </summary>
        public ReplTerminalResponse ReplicateTerminals(string appId,
                                                       string appType,
                                                       string storeId,
                                                       int batchSize,
                                                       bool fullReplication,
                                                       string lastKey,
                                                       string maxKey)
        {
            const string operation = "ReplicateTerminals";
            var parms = new { AppId = appId, AppType = appType, StoreId = storeId, BatchSize = batchSize, FullReplication = fullReplication, LastKey = lastKey, MaxKey = maxKey };
            return PostData<ReplTerminalResponse>(parms, operation);
        }
      
        /// <summary>
        /// Tender types and tender type currencies are two operations with identical arguments.
        /// This method and ReplicateStoreTenderTypeCurrency differ only in operation name and
        /// result type.
        /// </summary>
        public ReplStoreTenderTypeResponse ReplicateStoreTenderTypes(string appId,
                                                string appType,
                                                      string storeId,
                                                      int batchSize,
                                                      bool fullReplication,
                                                      string lastKey,
                                                      string maxKey)
        {
            const string operation = "ReplicateStoreTenderTypes";
            var parms = new { AppId = appId, AppType = appType, StoreId = storeId, BatchSize = batchSize, FullReplication = fullReplication, LastKey = lastKey, MaxKey = maxKey };
            return PostData<ReplStoreTenderTypeResponse>(parms, operation);
        }

        public ReplStoreTenderTypeCurrencyResponse ReplicateStoreTenderTypeCurrency(string appId,
                                                                        string appType,
                                                                        string storeId,
                                                                        int batchSize,
                                                                        bool fullReplication,
                                                                        string lastKey,
                                                                        string maxKey)
        {
            const string operation = "ReplicateStoreTenderTypeCurrency";
            var parms = new { AppId = appId, AppType = appType, StoreId = storeId, BatchSize = batchSize, FullReplication = fullReplication, LastKey = lastKey, MaxKey = maxKey };
            return PostData<ReplStoreTenderTypeCurrencyResponse>(parms, operation);
        }

        /// <summary>
        /// PLU data uses the standard seven-value request under the operation name ReplicatePlu.
        /// </summary>
        public ReplPluResponse ReplicatePlu(string appId,
                                            string appType,
                                            string storeId,
                                            int batchSize,
                                            bool fullReplication,
                                            string lastKey,
                                            string maxKey)
        {
            const string operation = "ReplicatePlu";
            var parms = new { AppId = appId, AppType = appType, StoreId = storeId, BatchSize = batchSize, FullReplication = fullReplication, LastKey = lastKey, MaxKey = maxKey };
            return PostData<ReplPluResponse>(parms, operation);
        }

        /// <summary>
        /// Works the other way from the rest of the class: instead of asking for a batch, it sends
        /// one ReplicateTransaction object and returns PostData's bool instead of a response class.
        /// The object is wrapped under the property name list even though it is a single object,
        /// and no null check is made on it.
        /// </summary>
        public bool ReplicateTransaction(ReplicateTransaction list)
        {
            const string operation = "ReplicateTransaction";
            var parms = new { list = list }; 
            return PostData<bool>(parms, operation);
        }

        /// <summary>
        /// Completes the staff group with ReplicateStaff and ReplicateStaffPermission. The request
        /// carries the same seven values and no staff id.
        /// </summary>
        public ReplStaffStoreLinkResponse ReplicateStaffStoreLink(
                                        string appId,
                                        string appType,
                                        string storeId,
                                        int batchSize,
                                        bool fullReplication,
                                        string lastKey,
                                        string maxKey)
        {
            const string operation = "ReplicateStaffStoreLink";
            var parms = new { AppId = appId, AppType = appType, StoreId = storeId, BatchSize = batchSize, FullReplication = fullReplication, LastKey = lastKey, MaxKey = maxKey };
            return PostData<ReplStaffStoreLinkResponse>(parms, operation);
        }

        /// <summary>
        /// The three hierarchy calls name their local obj instead of parms. The name has no effect,
        /// because only the object's property names and values reach PostData.
        /// </summary>
        public ReplHierarchyResponse ReplicateHierarchy(string appId, string appType, string storeId, int batchSize, bool fullReplication, string lastKey, string maxKey)
        {
            const string operation = "ReplicateHierarchy";
            var obj = new { AppId = appId, AppType = appType, StoreId = storeId, BatchSize = batchSize, FullReplication = fullReplication, LastKey = lastKey, MaxKey = maxKey };
            return PostData<ReplHierarchyResponse>(obj, operation);
        }

        /// <summary>
        /// Nodes are requested separately from their hierarchy and no hierarchy id is passed, so
        /// matching nodes to hierarchies happens outside this class.
        /// </summary>
        public ReplHierarchyNodeResponse ReplicateHierarchyNode(string appId, string appType, string storeId, int batchSize, bool fullReplication, string lastKey, string maxKey)
        {
            const string operation = "ReplicateHierarchyNode";
            var obj = new { AppId = appId, AppType = appType, StoreId = storeId, BatchSize = batchSize, FullReplication = fullReplication, LastKey = lastKey, MaxKey = maxKey };
            return PostData<ReplHierarchyNodeResponse>(obj, operation);
        }

        /// <summary>
        /// Leaves are the third hierarchy operation. They take the same arguments as
        /// ReplicateHierarchy and ReplicateHierarchyNode and return a ReplHierarchyLeafResponse.
        /// </summary>
        public ReplHierarchyLeafResponse ReplicateHierarchyLeaf(string appId, string appType, string storeId, int batchSize, bool fullReplication, string lastKey, string maxKey)
        {
            const string operation = "ReplicateHierarchyLeaf";
            var obj = new { AppId = appId, AppType = appType, StoreId = storeId, BatchSize = batchSize, FullReplication = fullReplication, LastKey = lastKey, MaxKey = maxKey };
            return PostData<ReplHierarchyLeafResponse>(obj, operation);
        }
    }
}
