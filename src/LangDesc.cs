/*
 * Holds one description text with its language ID; the ID is upper-cased on construction, while
 * the text is kept as given.
 */
using System;


namespace Sage.XA
{
    class LangDesc
    {
        string langId;
        string description;

        public string LangId
        {
            get { return langId; }
        }

        public string Description
        {
            get { return description; }
        }

        public LangDesc(string langID, string description)
        {
            this.langId = langID.ToUpper();
            this.description = description;
        }
    }
}
