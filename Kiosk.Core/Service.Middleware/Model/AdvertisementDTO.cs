/*
 * Holds one advertisement: its title, media file id, optional start and end dates and screen
 * flags. AdvertisementType is text, parsed ignoring case during sync.
 */
using System;

namespace Service.Middleware.Model
{
    public class AdvertisementDTO
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string AdvertisementType { get; set; }
        public string DataFileGuid { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public bool HomeScreen { get; set; }
        public bool ScreenSaver { get; set; }
        public bool FullScreen { get; set; }
        public bool ShowTitle { get; set; }
    }
}
