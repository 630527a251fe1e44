namespace QuaveRix.Models
{
    /// <summary>
    /// A product package as the distribution server describes it; the same shape is kept in the
    /// install folder as productInfo.json.
    /// </summary>
    public class SkuInfo
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Version { get; set; }

        public SkuItem[] Items { get; set; }
    }
}
