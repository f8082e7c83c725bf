using System.Xml;

namespace TormeBex.RSS
{
    /// <summary>
    /// One update offer: an item of the feed, read from its child elements
    /// (title, link, description, version, and category "test" for a test build).
    /// Elements it does not know are skipped.
    /// </summary>
    public class XMLItem
    {
        public XMLItem(XmlNode itemNode)
        {
            foreach (XmlNode node in itemNode.ChildNodes)
            {
                switch (node.Name)
                {
                    case "title":
                        Title = node.InnerText;
                        break;
                    case "link":
                        Link = node.InnerText.Trim();
                        break;
                    case "description":
                        Description = node.InnerText;
                        break;
                    case "version":
                        Version = node.InnerText.Trim();
                        break;
                    case "category":
                        IsTest |= node.InnerText.Trim() == "test";
                        break;
                }
            }
        }

        public string Title { get; private set; }

        /// <summary>
        /// Where the new version is downloaded from.
        /// </summary>
        public string Link { get; private set; }

        /// <summary>
        /// The release notes.
        /// </summary>
        public string Description { get; private set; }

        public string Version { get; private set; }

        public bool IsTest { get; private set; }
    }
}
