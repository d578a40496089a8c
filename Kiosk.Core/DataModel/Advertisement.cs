/*
 * Plain data classes for content the kiosk shows: an advertisement with its type, optional start
 * and end dates and display flags, and a stored file that holds its content as a raw byte array
 * along with creation and last-access times.
 */
using System;

namespace DataModel
{
    public enum AdvertisementTypes
    {
        BannerAd,
        HtmlMenu,
        Image,
        Poster,
        Sponsored,
        Video
    }

    public class Advertisement
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Both dates are nullable, so an advertisement can have no start date, no end date, or
        /// neither.
        /// </summary>
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public AdvertisementTypes AdvertisementType { get; set; }
        public bool ScreenSaver { get; set; }
        public bool HomeScreen { get; set; }
        public bool FullScreen { get; set; }
        public bool ShowTitle { get; set; }
        public string DataFileGuid { get; set; }
        public DataFile DataFile { get; set; }
    }

    public class DataFile
    {
        public string Id { get; set; }
        public byte[] Data { get; set; }
        public DateTime LastAccessed { get; set; }
        public DateTime Created { get; set; }
    }
}
