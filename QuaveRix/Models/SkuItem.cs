namespace QuaveRix.Models
{
    /// <summary>
    /// One file of a package. Path is relative to the install folder, XxHash is XXH64 (seed 0) as
    /// 16 hex digits.
    /// </summary>
    public record SkuItem
    {
        public string Path { get; set; }

        public long Size { get; set; }

        public string Source { get; set; }

        public string XxHash { get; set; }
    }
}
