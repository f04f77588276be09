using System.Collections.Generic;

namespace MelriVik.Omni.Domain.DataModel.Base.Replication
{
    /// <summary>
    /// One page of a replicated table. LastKey is fed back to get the next page; MaxKey is the last
    /// key of the table; RecordsRemaining counts what is left after this page.
    /// </summary>
    public abstract class ReplResponse<T>
    {
        public string LastKey { get; set; }
        public string MaxKey { get; set; }
        public int RecordsRemaining { get; set; }
        public List<T> Records { get; set; } = new List<T>();
    }
}
