namespace K3Daten
{
    /// <summary>
    /// A product of a channel set as shown to a customer on the web: seminar, webinar, video or
    /// subscription with its links.
    /// </summary>
    public class ChannelSetsData
    {
        public enum productTypes
        {
            Kurs,
            Webinar,
            Video,
            video,
            youTubeVideo,
            Abo,
            Products
        }

        public int ID { get; set; }
        public bool IsFromChannelSet { get; set; }
        public productTypes ProductType { get; set; }
        public string Product { get; set; }
        public string ProductIDInitialShortCode { get; set; }
        public string Type { get; set; }
        public string Titel { get; set; }
        public string DescriptionLong { get; set; }
        public string Length { get; set; }
        public string GuidKurs { get; set; }
        public string URL { get; set; }
        public string URLWithAuthParameter { get; set; }
    }
}
