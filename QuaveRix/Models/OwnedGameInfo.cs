namespace QuaveRix.Models
{
    public class OwnedGameInfo
    {
        public string Title { get; set; }

        public Genre Genre { get; set; }

        public string ImageUrl { get; set; }

        public string ForumUrl { get; set; }

        public string StoreUrl { get; set; }
    }
}
