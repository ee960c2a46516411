/*
 * A closed set of relationship kinds, each one instance carrying the name the service uses. The
 * constructor is private, so only the static fields exist, and since Equals is not overridden two
 * kinds match only when they are the same field.
 */
namespace Studio.NorveVik.Enums.Catalog
{
    /// <summary>
    /// A relationship kind as the service names it; the PriviNex kinds are listed below.
    /// </summary>
    public sealed class ItemRelationshipType
    {
        public string Name { get; }

        private ItemRelationshipType(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Interpolating a kind therefore yields its name, for example "PartIntoParts", rather than
        /// the type name.
        /// </summary>
        public override string ToString() => Name;

        public static class PriviNex
        {
            public static readonly ItemRelationshipType PartIntoParts = new ItemRelationshipType("PartIntoParts");
            public static readonly ItemRelationshipType PartIntoSpareParts = new ItemRelationshipType("PartIntoSpareParts");
            public static readonly ItemRelationshipType PartOutToAlternate = new ItemRelationshipType("PartOutToAlternate");
            public static readonly ItemRelationshipType PartOutToCounterpart = new ItemRelationshipType("PartOutToCounterpart");
            public static readonly ItemRelationshipType PartOutToPattern = new ItemRelationshipType("PartOutToPattern");
            public static readonly ItemRelationshipType ComplementaryPart = new ItemRelationshipType("ComplementaryPart");
        }
    }
}
