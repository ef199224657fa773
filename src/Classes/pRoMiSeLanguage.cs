/*
 * Reads one language's texts from an XML language file: ListLangInfo loads the whole file on each
 * call, selects the Text elements under the given page and group, and returns them as
 * Language_Data pairs of text id and inner text.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace pRoMiSeLanguage
{
    public class Language_Data
    {
        public int TextID;
        public string Lang;
    }

    public class pRoMiSeLanguage
    {
        /// <summary>
        /// Desc: The texts of a page's group in a language from a language file (textId -1: all of them)
        /// </summary>
        public static List<Language_Data> ListLangInfo(int pageId, int groupId, int textId, int langId, string langPath)
        {
            XmlDocument langDocument = new XmlDocument();
            langDocument.Load(langPath);

            List<Language_Data> langList = new List<Language_Data>();
            foreach (XmlElement text in langDocument.SelectNodes("/Language/Page[@PageID='" + pageId + "']/Group[@GroupID='" + groupId + "']/Text"))
            {
                // Attributes are compared as strings, so a TextID of "07" would not match 7;
                // textId -1 skips that test and keeps every text whose LangID matches.
                if ((textId == -1 || text.GetAttribute("TextID") == textId.ToString()) && text.GetAttribute("LangID") == langId.ToString())
                {
                    Language_Data langData = new Language_Data();
                    langData.TextID = int.Parse(text.GetAttribute("TextID"));
                    langData.Lang = text.InnerText;
                    langList.Add(langData);
                }
            }
            return langList;
        }
    }
}
