/*
 * Equality comparer for IScDetail that matches two details of the same type by their full content.
 * Property changes compare name, old value and new value; added names compare the name alone;
 * name-value pairs compare name and value. Container and unlisted detail types never compare
 * equal, even to themselves, and their hash is just the detail type.
 */
using System;
using System.Collections.Generic;
using SCMLib.DatabaseManagement;

namespace SCMLib.EventAnalysis.Filters.Comparers
{
    public class PropertiesFullComparer : IEqualityComparer<IScDetail>
    {
        public bool Equals(IScDetail x, IScDetail y)
        {
            if (x == null || y == null)
                return false;

            // Details of differing types never match, so each case below only sees two details of
            // one type.
            if (x.DetailType != y.DetailType)
                return false;

            switch (x.DetailType)
            {
                case ScDetailsTypes.PropertyAdd:
                case ScDetailsTypes.PropertyModify:
                case ScDetailsTypes.PropertyRemove:
                case ScDetailsTypes.SessionPropertyModify:
                    {
                        // The four property change types are read as PropertyChange. They match
                        // only when name, old value and new value are all equal under ordinal
                        // comparison.
                        var xChange = x as PropertyChange;
                        var yChange = y as PropertyChange;
                        return string.Equals(xChange.Name, yChange.Name)
                            && string.Equals(xChange.OldValue, yChange.OldValue)
                            && string.Equals(xChange.NewValue, yChange.NewValue);
                    }
                case ScDetailsTypes.PropertyNameAdded:
                    {
                        var xChange = x as PropertyNameChange;
                        var yChange = y as PropertyNameChange;
                        return string.Equals(xChange.Name, yChange.Name);
                    }

                // Name-value pairs match when both name and value are equal; a null value equals
                // only another null.
                case ScDetailsTypes.PropertyNameValue:
                {
                        var xChangeValue1 = x as PropertyNameValue;
                        var yChangeValue1 = y as PropertyNameValue;
                        if (string.Equals(xChangeValue1.Name, yChangeValue1.Name))
                        {
                            return string.Equals(xChangeValue1.Value, yChangeValue1.Value);
                        }
                        return false;
                    }
                // Container details and any unlisted type return false, so in a HashSet each of
                // them stays apart from every other detail.
                case ScDetailsTypes.ContainerAdded:
                case ScDetailsTypes.ContainerRemoved:
                default:
                    return false;
            }
        }

        public int GetHashCode(IScDetail obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            // Every hash starts from the detail type. Content is XORed in only for the types whose
            // content Equals compares.
            var hCode = obj.DetailType.GetHashCode();

            switch (obj.DetailType)
            {
                case ScDetailsTypes.PropertyAdd:
                case ScDetailsTypes.PropertyModify:
                case ScDetailsTypes.PropertyRemove:
                case ScDetailsTypes.SessionPropertyModify:
                    {
                        var change = obj as PropertyChange;
                        // Null old and new values hash as empty strings while Equals still tells
                        // null from empty; this is allowed because only equal items must share a
                        // hash.
                        return hCode
                            ^ StringComparer.Ordinal.GetHashCode(change.Name)
                            ^ StringComparer.Ordinal.GetHashCode(change.OldValue ?? string.Empty)
                            ^ StringComparer.Ordinal.GetHashCode(change.NewValue ?? string.Empty);
                    }
                case ScDetailsTypes.PropertyNameAdded:
                    {
                        var change = obj as PropertyNameChange;
                        return hCode
                            ^ StringComparer.Ordinal.GetHashCode(change.Name);
                    }
                case ScDetailsTypes.PropertyNameValue:
                {
                        var change = obj as PropertyNameValue;
                        return hCode
                            ^ StringComparer.Ordinal.GetHashCode(change.Name)
                            ^ StringComparer.Ordinal.GetHashCode(change.Value ?? string.Empty);
                    }
                case ScDetailsTypes.ContainerAdded:
                case ScDetailsTypes.ContainerRemoved:
                default:
                    return hCode;
            }
        }
    }
}
