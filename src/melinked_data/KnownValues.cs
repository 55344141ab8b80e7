namespace melinked_data
{
    public static class KnownValues
    {
        // VIAF's code for the LC/NACO authority file.
        public const string VIAF_INDEX_LC_NACO = "lc";
    }
}
