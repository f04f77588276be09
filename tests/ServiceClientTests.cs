/*
 * Checks the loyalty, recommendation, replication, terminal and transaction repositories against
 * the back-office service that the "service" collection fixture starts, looking both at what they
 * return and at the requests the service records. The repositories are built with no arguments, so
 * they reach the service through the ServiceUrl setting the fixture writes.
 * fixture.Service.Requests is read by position, with its last entry being the most recent call.
 * Every test in the collection shares one service and one settings store, so what one test writes
 * or pushes is visible to the others.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using MelriVik.Omni.Domain.DataModel.Base.Data;
using MelriVik.Omni.Domain.DataModel.Base.SalesEntries;
using MelriVik.Omni.Domain.DataModel.Loyalty.Members;
using MelriVik.Omni.Domain.DataModel.Pos.Transactions;
using MelriVik.Omni.Infrastructure.Data.Omniservice.Pos.LoyaltyContacts;
using MelriVik.Omni.Infrastructure.Data.Omniservice.Pos.Recommendations;
using MelriVik.Omni.Infrastructure.Data.Omniservice.Pos.Replication;
using MelriVik.Omni.Infrastructure.Data.Omniservice.Pos.Terminals;
using MelriVik.Omni.Infrastructure.Data.Omniservice.Pos.Transactions;
using Plugin.Settings;
using Xunit;

/// <summary>
/// Joining this collection makes xUnit run these tests one after another, together with
/// TransactionTests, against the same service instance.
/// </summary>
[Collection("service")]
public class ServiceClientTests
{
    private readonly ServiceFixture fixture;

    public ServiceClientTests(ServiceFixture fixture)
    {
        this.fixture = fixture;
    }

    [Fact]
    public void LoyaltyContactsAreSearchedAndLookedUpByCard()
    {
        var repository = new LoyaltyContactRepository();

        Assert.Equal(new[] { "10021" }, repository.ContactSearch(ContactSearchType.Name, "anna", 1).Select(c => c.Id));
        Assert.Equal("Anna Jones", repository.ContactGetByCardId("10021", 10).Name);
        Assert.Equal(new[] { "OF1" }, repository.GetPublishedOffers("10021", "40020").Select(o => o.Id));
        Assert.Equal(new[] { "R001", "R002" }, repository.GetSalesEntriesByCardId("10021", 5).Select(e => e.Id));
        Assert.Equal("10022", repository.GetSalesEntryById("R001", DocumentIdType.Order).CardId);
    }

    [Fact]
    public void RecommendationsAreAskedForTheItemsAndNotAtAllWithoutItems()
    {
        var repository = new RecommendationsRepository();

        Assert.True(repository.IsActive());
        Assert.Equal(new[] { "40050", "40060", "40070" }, repository.GetRecommendedItemIDList("10021", "S0001", new List<string> { "40020", "40030" }));
        // The item ids reach the service as one comma-joined itemIds parameter, in the order they
        // were given.
        Assert.Equal("40020,40030", (string)fixture.Service.Requests.Last().Parameters["itemIds"]);
        // An empty item list must return empty without calling the service; comparing the request
        // count before and after proves that no request was made.
        var requests = fixture.Service.Requests.Count;
        Assert.Empty(repository.GetRecommendedItemIDList("10021", "S0001", new List<string>()));
        Assert.Equal(requests, fixture.Service.Requests.Count);
    }

    [Fact]
    public void EveryTableReplicatesInPagesAndTransactionsArePushed()
    {
        var repository = new ReplicationRepository();
        var pages = new List<int>();
        string lastKey = null;
        int remaining;
        // Pages through items in batches of 2, passing each page's LastKey back in until
        // RecordsRemaining reaches zero; five records give pages of 2, 2 and 1.
        do
        {
            var page = repository.ReplicateItems("POS", "POS", "S0001", 2, true, lastKey, null);
            pages.Add(page.Records.Count);
            lastKey = page.LastKey;
            remaining = page.RecordsRemaining;
        }
        while (remaining > 0);
        Assert.Equal(new[] { 2, 2, 1 }, pages);

        var arguments = new Dictionary<string, object> { ["appId"] = "POS", ["appType"] = "POS", ["storeId"] = "S0001", ["terminalId"] = "P0001", ["batchSize"] = 100, ["fullReplication"] = true };
        // Every method whose return type name starts with Repl is invoked by reflection, each
        // parameter filled by name from arguments or with null for any other name; with a batch
        // size of 100 each table must return its records in a single page.
        foreach (var method in typeof(ReplicationRepository).GetMethods().Where(m => m.ReturnType.Name.StartsWith("Repl")))
        {
            dynamic page = method.Invoke(repository, method.GetParameters().Select(p => arguments.GetValueOrDefault(p.Name)).ToArray());
            Assert.True(((ICollection)page.Records).Count > 0, method.Name);
            Assert.Equal(0, (int)page.RecordsRemaining);
        }

        // A transaction pushed through replication must be readable back through
        // TransactionRepository by terminal P0003 and its receipt number.
        var pushed = new RetailTransaction { Id = "PUSH-1", ReceiptNumber = "000000500", Terminal = new MelriVik.Omni.Domain.DataModel.Base.Setup.Terminal { Id = "P0003" } };
        Assert.True(repository.ReplicateTransaction(new ReplicateTransaction { Transactions = { pushed } }));
        Assert.Equal("PUSH-1", new TransactionRepository().GetTransactionByReceiptNumber("S0001", "P0003", "000000500").Id);
    }

    [Fact]
    public void RegistrationIsRefusedAndClearsTheStoredKey()
    {
        // Seeds a stale key so the test can show that a refused registration removes it.
        CrossSettings.Current.AddOrUpdateValue("LicenceKey", "stale");
        var repository = new TerminalRepository();

        // A refusal comes back as an empty string, and the enum AppType.Pos is sent to the service
        // as the text POS.
        Assert.Equal("", repository.Registration("P0001", "device-1", TerminalRepository.AppType.Pos));
        Assert.Null(CrossSettings.Current.GetValueOrDefault("LicenceKey", null));
        Assert.Equal("POS", (string)fixture.Service.Requests.Last().Parameters["AppType"]);
        Assert.Equal("000000041", repository.GetLastReceiptID("P0001"));
    }

    [Fact]
    public void AnErrorReplyRaisesWithTheServiceMessage()
    {
        // The service answers an unknown card id with an error reply, which surfaces as
        // HttpRequestException carrying the service's own message text.
        var error = Assert.Throws<HttpRequestException>(() => new LoyaltyContactRepository().ContactGetByCardId("99999", 10));

        Assert.Contains("No Contacts record with Id 99999", error.Message);
    }
}
