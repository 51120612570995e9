using System;

namespace SBM.WebServices.Data
{
    /// <summary>
    /// A directive (a task set to the player), with its three tiers' target amounts and rewards.
    /// </summary>
    [Serializable]
    public class DirectiveData
    {
        public int ID { get; set; }

        public string Description { get; set; }

        public string Asset { get; set; }

        public int Reward1 { get; set; }

        public int Reward2 { get; set; }

        public int Reward3 { get; set; }

        public int Amount1 { get; set; }

        public int Amount2 { get; set; }

        public int Amount3 { get; set; }
    }
}
