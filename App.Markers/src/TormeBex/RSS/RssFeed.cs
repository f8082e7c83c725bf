/*
 * Loads an RSS XML document once, from a file path or a stream, and reads channel fields and items
 * from it with XPath queries. The four channel properties query the document again on every read,
 * while Items builds its XMLItem list on first access and returns that same list afterwards. A
 * load failure throws from the constructor, so no instance exists without a parsed document.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace TormeBex.RSS
{
    public class RssFeed
    {
        private XmlDocument internalXmlDocument;
        private List<XMLItem> internalItems;

        public RssFeed(string XMLfile)
        {
            internalXmlDocument = new XmlDocument();
            internalXmlDocument.Load(XMLfile);
        }

        public RssFeed(Stream XMLstream)
        {
            internalXmlDocument = new XmlDocument();
            internalXmlDocument.Load(XMLstream);
        }

        public string Title
        {
            get
            {
                // With no /rss/channel/title element, Item(0) returns null and reading InnerText
                // throws NullReferenceException; Link, Description and Language behave the same
                // way.
                return internalXmlDocument.SelectNodes("/rss/channel/title").Item(0).InnerText;
            }
        }

        public string Link
        {
            get
            {
                return internalXmlDocument.SelectNodes("/rss/channel/link").Item(0).InnerText;
            }
        }

        public string Description
        {
            get
            {
                return internalXmlDocument.SelectNodes("/rss/channel/description").Item(0).InnerText;
            }
        }

        public string Language
        {
            get
            {
                return internalXmlDocument.SelectNodes("/rss/channel/language").Item(0).InnerText;
            }
        }

        public List<XMLItem> Items
        {
            get
            {
                // The list is cached in internalItems, so every caller shares and can change one
                // instance; a feed with no item elements yields an empty list.
                if (internalItems == null)
                {
                    internalItems = new List<XMLItem>();

                    XmlNodeList nodeList = internalXmlDocument.SelectNodes("/rss/channel/item");

                    foreach (XmlNode node in nodeList)
                    {
                        internalItems.Add(new XMLItem(node));
                    }
                }

                return internalItems;
            }
        }
    }
}
