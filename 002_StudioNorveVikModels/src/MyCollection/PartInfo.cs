/*
 * Carries one inventory record: item number, inventory item and color IDs, quantity, and an update
 * time stored as a long.
 */
using System;
using Newtonsoft.Json;
using Object = System.Object;

namespace Studio.NorveVik.Models.MyCollection
{
    public class PartInfo
    {
        public string ItemNo { get; set; }
        public long InvItemID { get; set; }
        public int InvQty { get; set; }
        public int InvColorID { get; set; }
        public long InvUpdateDate { get; set; }
    }
}
