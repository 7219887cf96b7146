namespace SharePointOTF
{
    /// <summary>
    /// One pattern's merged values in GetTagString. A value type, so each dictionary entry is its
    /// own copy of the single element that GetTagString fills for every pattern it reads.
    /// </summary>
    public struct PatternElement
    {
        public int RiskLevel;
        public int Confidence;
        public int count;
        public int Monetary;
        public string TemplateNames;
    }
}
