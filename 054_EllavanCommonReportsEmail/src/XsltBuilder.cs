/*
 * Produces a compiled XSLT transform by filling placeholders in a source stylesheet string and
 * loading the result. The constructor records delegates for the styles and body placeholders.
 * Build then invokes them, replaces each placeholder, parses the text with XmlReader and compiles
 * it. The delegates are bound to virtual methods and called only during Build, so subclass
 * overrides and their initialized fields take effect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Xsl;

namespace Ellavan.Common.Reports.Email
{
    public class XsltBuilder : IXsltBuilder
    {
        /// <summary>
        /// Maps placeholder text to a function that computes its replacement; the functions are
        /// evaluated on every Build.
        /// </summary>
        private readonly IEnumerable<KeyValuePair<string, Func<string>>> _parameters;
        public XsltBuilder()
        {
            _parameters = CreateParameters();
        }
        public XslCompiledTransform Build()
        {
            // Each call rebuilds and recompiles the stylesheet, and the reader is disposed once
            // Load has consumed it.
            using (var xmlReader = CreateXslCompiledTransform())
            {
                var xslCompiledTransform = new XslCompiledTransform();
                xslCompiledTransform.Load(xmlReader);
                return xslCompiledTransform;
            }
        }

        private string GetXsltTemplate()
        {
            var result = ReportXsltBuilderResources.SourceTemplate;
            foreach (var parameter in _parameters)
            {
                // Replace changes every occurrence of the key, and a key missing from the source
                // leaves the text unchanged.
                result = result.Replace(parameter.Key, parameter.Value.Invoke());
            }
            return result;
        }

        private XmlReader CreateXslCompiledTransform()
        {
            var xmlReader = XmlReader.Create(new StringReader(GetXsltTemplate()));
            return xmlReader;
        }

        protected virtual string GetStylesTemplate()
        {
            return string.Empty;
        }
        /// <summary>
        /// With these defaults, the body placeholder receives only the title template.
        /// </summary>
        protected virtual string GetBodyTemplate()
        {
            return string.Empty;
        }
        protected virtual string GetTitleTemplate()
        {
            return ReportXsltBuilderResources.TitleTemplate;
        }
        private string GetAggregatedGetBodyTemplate()
        {
            return
                GetTitleTemplate() +
                GetBodyTemplate();
        }
        private IEnumerable<KeyValuePair<string, Func<string>>> CreateParameters()
        {
            var result = new Dictionary<string, Func<string>>();
            result.Add("{{{Styles}}}", GetStylesTemplate);
            result.Add("{{{Body}}}", GetAggregatedGetBodyTemplate);
            return result;
        }
    }
}
