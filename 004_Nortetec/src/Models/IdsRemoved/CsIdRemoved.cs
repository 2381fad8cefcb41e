using Nortetec.Models.Generic;

namespace Nortetec.Models.IdsRemoved
{
    /// <summary>
    /// A station removed on the backend, identified by nortetec_id and sourceKey.
    /// </summary>
    public class CsIdRemoved
    {
        public long nortetec_id { get; set; }
        public string sourceKey { get; set; }
        public Lifecyclestate lifecyclestate { get; set; }
        public long lastUpdate { get; set; }
    }
}
