/*
 * Reads and writes named custom properties in a report XML document. Both directions find the
 * first CustomProperties element anywhere in the document, then pick its first child whose Name
 * child matches the requested name, then use that child's Value element. Reading returns its text
 * and writing replaces it. Nothing is created: a missing container, property or Value element
 * gives an empty string on read and no change on write.
 */
using System.Collections.Generic;
using System.Xml;

namespace EllaVan.SQLReportViewer
{
    internal static class CustomPropertiesParser
    {
        private static readonly string CustomPropertiesNodeName = "CustomProperties";
        private static readonly string CustomPropertyNameNodeName = "Name";
        private static readonly string CustomPropertyValueNodeName = "Value";

        public static string GetCustomProperty(XmlDocument document, string customPropertyName)
        {
            var customProperty = GetCustomPropertyNode(document, customPropertyName);
            if (customProperty == null)
            {
                // A missing property and an empty value both return empty, so callers cannot tell
                // them apart.
                return string.Empty;
            }

            var customPropertyValue = customProperty[CustomPropertyValueNodeName];
            if (customPropertyValue == null)
            {
                return string.Empty;
            }

            return customPropertyValue.InnerText;
        }

        public static void SetCustomProperty(XmlDocument document, string customPropertyName, string customPropertyValue)
        {
            var customProperty = GetCustomPropertyNode(document, customPropertyName);
            if (customProperty == null)
            {
                return;
            }

            var valueElement = customProperty[CustomPropertyValueNodeName];
            if (valueElement == null)
            {
                return;
            }

            valueElement.InnerText = customPropertyValue;
        }

        private static bool IsPropertyNameMatch(XmlNode xmlNode, string customPropertyName)
        {
            var nameElement = xmlNode[CustomPropertyNameNodeName];
            if (nameElement == null)
            {
                return false;
            }

            // The comparison ignores case under the current culture, so "Linked" matches "LINKED".
            return nameElement.InnerText.Equals(customPropertyName, System.StringComparison.CurrentCultureIgnoreCase);
        }

        private static IEnumerable<XmlNode> GetNodes(XmlNodeList nodes)
        {
            foreach (XmlNode node in nodes)
            {
                yield return node;
            }
        }

        private static XmlNode GetCustomPropertyNode(XmlDocument document, string customPropertyName)
        {
            var customPropertiesNode = GetCustomPropertiesNode(document);
            if (customPropertiesNode == null)
            {
                return null;
            }

            // Only direct children are searched, and Find returns the first match or null.
            var customProperties = new List<XmlNode>(GetNodes(customPropertiesNode.ChildNodes));
            return customProperties.Find(customProperty => IsPropertyNameMatch(customProperty, customPropertyName));
        }

        private static XmlNode GetCustomPropertiesNode(XmlDocument document)
        {
            // The XmlNodeList indexer yields null when no such element exists, and the callers
            // check for that null.
            return document.GetElementsByTagName(CustomPropertiesNodeName)[0];
        }
    }
}
