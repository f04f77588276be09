/*
 * Fetches one customer by id: PostData sends an object whose customerId property holds the id to
 * the CustomerGetByCustomerId operation and reads the reply into a Customer. An error reply
 * throws.
 */
using MelriVik.Omni.Domain.DataModel.Base.Retail;
using MelriVik.Omni.Infrastructure.Data.Omniservice.Base;

namespace MelriVik.Omni.Infrastructure.Data.Omniservice.Pos.Customers
{
    public class CustomerRepository : BaseRepository
    {
        public Customer CustomerGetByCustomerId(string customerId)
        {
            const string operation = "CustomerGetByCustomerId";
            var parms = new { customerId };
            return PostData<Customer>(parms, operation);
        }
    }
}
