/*
 * A concrete consumer system with no behaviour beyond the inherited supply priority.
 */
using System;
using BMS.Enum;

namespace BMS.Systems
{
    [Serializable]
    public class LoadSystem : Abstract.ConsumerBuildingSystem
    {
        public LoadSystem() : base() { }

        public LoadSystem(SupplyPriority priority) : base(priority) { }
    }
}
