namespace JalvaTro.Data.CostEstimateItemTypes
{
    /// <summary>
    /// Type of record
    /// </summary>
    public enum RecordType : byte
    {
        /// <summary>
        /// Recordova polozka (Pr)
        /// </summary>
        Pr,
        /// <summary>
        /// Soupis položek (Sp)
        /// </summary>
        Sp,
        /// <summary>
        /// Konstrukční stavební prvek (Pa = prefabrikát)
        /// </summary>
        Pa,
        /// <summary>
        /// Soubor staveb (Se)
        /// </summary>
        Se,
        /// <summary>
        /// Objekt (I)
        /// </summary>
        I,
        /// <summary>
        /// Values are implicit from 0 in member order, so inserting a member shifts the values of
        /// those after it.
        /// </summary>
        Si,
        /// <summary>
        /// Stavební objekt nebo provozní soubor (Sg)
        /// </summary>
        Sg
    }
}
