using System.Collections.Generic;
using MelriVik.Omni.Domain.DataModel.Pos.Transactions;

namespace MelriVik.Omni.Domain.DataModel.Base.Data
{
    /// <summary>
    /// Transactions made offline, pushed to the service in one call.
    /// </summary>
    public class ReplicateTransaction
    {
        public List<RetailTransaction> Transactions { get; set; } = new List<RetailTransaction>();
    }
}
