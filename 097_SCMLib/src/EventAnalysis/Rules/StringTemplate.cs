/*
 * Fills a composite format string such as "{0} at {1}" from arguments given by the caller or, by
 * default, from the template's own property list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SCMLib.EventAnalysis.Rules
{
    [Serializable]
    public class StringTemplate: ICloneable
    {
        public string template;
        public List<string> propertyList;

        public string Generate(params object[] args)
        {
            return String.Format(this.template, args);
        }

        public string Generate()
        {
            object[] args = null;
            // The list entries themselves become the arguments: with ["A", "B"], "{0} at {1}"
            // gives "A at B".
            args = this.propertyList.ToArray();

            return Generate(args);
        }

        public object Clone()
        {
            StringTemplate cloned = (StringTemplate)MemberwiseClone();
            // The list is copied so the clone's list can change without touching the original's.
            cloned.propertyList = new List<string>(this.propertyList);

            return cloned;
        }
    }
}
