/*
 * Pairs a screen type with a name for XML serialization and supplies a predicate for finding items
 * by screen type.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;

namespace TalviTo.Gen3.Core
{
    public class VideoItem
    {
        public VideoItem() { }
        [XmlAttribute(AttributeName = "ScreenType", DataType = "string")]
        public string Screen {get;set;}

        [XmlAttribute(AttributeName = "Name", DataType = "string")]
        public string Name { get; set; }

        /// <summary>
        /// Compares with string ==, which is an ordinal, case-sensitive match; the predicate can be
        /// passed to List&lt;VideoItem&gt;.Find or FindAll.
        /// </summary>
        public static Predicate<VideoItem> ByScreenType(string screenType)
        {
            return (delegate(VideoItem dr) { return (dr.Screen == screenType); });
        }
    }
}
