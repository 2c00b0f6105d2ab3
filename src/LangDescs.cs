using System;
using System.Collections.Generic;
using System.Linq;

namespace Sage.XA
{
    class LangDescs
    {
        private const string LANG_FALLBACK = "ENG";
        private List<LangDesc> descList = new List<LangDesc>();

        /// <summary>
        /// Constructor
        /// </summary>
        public LangDescs()
        {
        }

        /// <summary>
        /// Get the LangDesc list
        /// </summary>
        public List<LangDesc> DescList
        {
            // Returns a copy of the list. Adding to or removing from it leaves this object
            // unchanged, but the LangDesc entries are shared.
            get { return new List<LangDesc>(descList); }
        }

        /// <summary>
        /// Add an entry
        /// </summary>
        /// <param name="langDesc"></param>
        public void Add(LangDesc langDesc)
        {
            // Duplicates are allowed. GetDescription returns the first match.
            descList.Add(langDesc);
        }

        /// <summary>
        /// Add an entry from parameters
        /// </summary>
        /// <param name="langId"></param>
        /// <param name="description"></param>
        public void Add(string langId, string description)
        {
            descList.Add(new LangDesc(langId, description));
        }

        /// <summary>
        /// Given a language, return it's description
        /// </summary>
        /// <param name="langId"></param>
        /// <returns></returns>
        public string GetDescription(string langId)
        {
            string  description = null;
            for (int i = 0; i < descList.Count && description == null; ++i)
            {
                // Stored codes are upper-cased, so the code looked up is too.
                if (descList[i].LangId.Equals(langId.ToUpper()))
                    description = descList[i].Description;
            }
            // Falls back to ENG once. The recursion stops because langId then equals ENG. If ENG
            // is also missing, the result is null.
            if (description == null && langId != LANG_FALLBACK)
                description = GetDescription(LANG_FALLBACK);
            return description;
        }
    }
}
