/*
 * Abstract base for building systems that consume supply, adding a settable supply priority on top
 * of BuildingSystem.
 */
using System;
using BMS.Enum;

namespace BMS.Abstract
{
    [Serializable]
    public abstract class ConsumerBuildingSystem : BuildingSystem
    {
        public SupplyPriority SupplyPriority
        {
            get;
            set;
        }

        public ConsumerBuildingSystem() : base() { }

        /// <summary>
        /// Base construction still happens through the implicit parameterless base call.
        /// </summary>
        public ConsumerBuildingSystem(SupplyPriority supplyPriority)
        {
            this.SupplyPriority = supplyPriority;
        }
        
    }
}
