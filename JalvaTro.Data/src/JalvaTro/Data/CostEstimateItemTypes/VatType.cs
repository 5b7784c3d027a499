namespace JalvaTro.Data.CostEstimateItemTypes
{
    /// <summary>
    /// Type of VAT (Value Added Tax)
    /// </summary>
    public enum VatType : byte
    {
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Standard
        /// </summary>
        Standard = 1,

        /// <summary>
        /// Reduced
        /// </summary>
        Reduced = 2,

        /// <summary>
        /// Tax free
        /// </summary>
        TaxFree = 3
    }
}
