/*
 * Turns one change-history XML element into two display strings: a header built from its
 * attributes, and a bulleted text built from its Change children.
 */
using System.Xml.Linq;
using LanleTroAPI.Mvvm;

namespace wellaTix.Models
{
    public class ChangeStoryItem : VmBase
    {
        public ChangeStoryItem(XElement item)
        {
            Header = GetChangeStoryItemHeader(item);
            string changes = string.Empty;
            // ReSharper disable once PossibleNullReferenceException
            foreach (var xElement in item.Elements("Change"))
            {
                changes += "- " + xElement.Value + System.Environment.NewLine;
            }
            // Each Change becomes a line "- value", and TrimEnd then strips the trailing newline
            // characters. Two changes a and b give "- a", NewLine, "- b"; no Change elements give
            // an empty string.
            Changes = changes.TrimEnd(System.Environment.NewLine.ToCharArray());
        }
        public string Header { get; }
        public string Changes { get; }
        /// <summary>
        /// Appends only the attributes that are present, e.g. Product P, DisplayName N, Version 1.2
        /// and Date D give "P: N 1.2 (D)". A missing DisplayName still leaves its trailing space.
        /// </summary>
        private string GetChangeStoryItemHeader(XElement item)
        {
            string header = string.Empty;
            var attribute = item.Attribute("Product");
            if (attribute != null)
                header += attribute.Value + ": ";
            header += item.Attribute("DisplayName")?.Value + " ";
            attribute = item.Attribute("Version");
            if (attribute != null)
                header += attribute.Value + " ";
            attribute = item.Attribute("Date");
            if (attribute != null)
                header += "(" + attribute.Value + ")";
            return header;
        }
    }
}
