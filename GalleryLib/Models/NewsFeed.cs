/*
 * Loads an RSS feed at construction and keeps the items published within the last 30 days, newest
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.ServiceModel.Syndication;
using System.Xml;

namespace GalleryLib.Models
{
    public class NewsFeed
    {
        public static string RSSFeedUrl { get; set; } = "https://news.google.com/rss/search?q=opensea+nft";

        public List<SyndicationItem> NewsItems { get; set; } = new List<SyndicationItem>();

        public NewsFeed()
        {
            // The download and parse run synchronously inside the constructor, so network or XML
            // errors surface from new NewsFeed().
            using var xmlReader = XmlReader.Create(RSSFeedUrl);
            var feed = SyndicationFeed.Load(xmlReader);
            xmlReader.Close();
            
            // An item dated 31 days ago is dropped, and one dated yesterday is kept.
            foreach (var item in feed.Items.Where(i => i.PublishDate > DateTime.Now.AddDays(-30)).OrderByDescending(i => i.PublishDate).ToList())
            {
                NewsItems.Add(item);
            }
        }
    }
}
