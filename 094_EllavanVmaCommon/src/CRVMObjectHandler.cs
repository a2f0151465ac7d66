/*
 * Loads text rule files, some embedded in the assembly and the rest from the config and data
 * folders, into pattern tables. It then uses them to decide which object properties are accepted,
 * reported or omitted, and to map property names and values to friendly forms. The constructor
 * stores paths and flags and calls LoadObjectsList, which rebuilds the tables. AcceptProperty,
 * ReportProperty and OmitUpgrade match names with the wildcard matcher IsMatch and memoize results
 * until ClearCaches. Mapping methods fill placeholders and marker-delimited property names with
 * values from CRVMObject property tables, and MergeProperties, ReArrangeArrayProperties and
 * DeArrangeArrayProperties rewrite change details and property tables in place by the notation and
 * rename rules.
 */
namespace Ellavan.Vma.Common
{
    using Ellavan.Vma.Common.Logging;
    using PrivaLio;
    using PrivaLio.DataBase.CRVM;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using TraceHelper = Ellavan.Vma.Common.Logging.TraceHelper;

    public class CRVMObjectHandler
    {
        private readonly CancellationToken cancellationToken;

        private readonly Action<string> healthProvider;

        /// <summary>
        /// When true, LoadObjectsList loads the managed property lists and fills requiredProps; it
        /// is switched off when the default resource cannot be read.
        /// </summary>
        private bool filterSnapshot;

        private bool filterPrincipals;

        /// <summary>
        /// Folder holding the editable rule files that LoadObjectsList reads.
        /// </summary>
        private readonly string configPath;

        /// <summary>
        /// Folder of the cached unmapped-object list, read at load and rewritten by
        /// StoreCachedLists.
        /// </summary>
        private readonly string dataPath;

        /// <summary>
        /// Object.property patterns from the listing, one per type when a line lists several types
        /// with '|'; AcceptProperty and ReportProperty match names against them.
        /// </summary>
        private HashSet<string> props;

        /// <summary>
        /// Lines of the omitted-properties file; ReportProperty matches them as wildcards while
        /// ReportObject tests exact membership.
        /// </summary>
        private HashSet<string> omitProps;

        /// <summary>
        /// Patterns marked with a leading '~' in the listing; checkDetail2Keep tests exact
        /// membership.
        /// </summary>
        private HashSet<string> keepProps;

        /// <summary>
        /// Patterns that ReportProperty excludes only when called with forAdd true.
        /// </summary>
        private HashSet<string> omitAddedProps;

        /// <summary>
        /// Entries of the form property=value:dependent from the omit-properties-of-object file.
        /// </summary>
        private List<DependentProps> dependentProps;

        /// <summary>
        /// Version number to patterns, built from the embedded upgrade resources; OmitUpgrade scans
        /// the versions in a range.
        /// </summary>
        private Dictionary<int, HashSet<string>> omitPropsUpgrade;

        #region Configuration information

        /// <summary>
        /// Pattern to alias text; the alias may hold index placeholders and marker-delimited
        /// property names, which MapPropertyName and ChangeNameToFriendly resolve.
        /// </summary>
        private Hashtable friendlyProps;

        /// <summary>
        /// Pattern to the type word written before the first dot of a listing line; MapPropertyType
        /// reads it.
        /// </summary>
        private Hashtable propTypes;

        /// <summary>
        /// Key to template from the map file; fn_MapPropValue expands the templates recursively.
        /// </summary>
        private Hashtable mappedProps;

        /// <summary>
        /// Exact property names that OmitElement found to match an omit pattern, so they can be
        /// tested without wildcards.
        /// </summary>
        private Hashtable strongOmitProps;

        /// <summary>
        /// Exact names whose alias matched with no wildcard captures, recorded unexpanded by
        /// ChangeNameToFriendly.
        /// </summary>
        private Hashtable strongFriendlyProps;

        /// <summary>
        /// Exact object names that OmitElement found to match an omit pattern.
        /// </summary>
        private Hashtable strongOmitObjects;

        /// <summary>
        /// Names cached in the data folder; LoadObjectsList reads them and StoreCachedLists writes
        /// them back when their count has changed.
        /// </summary>
        private HashSet<string> invalidProps;

        /// <summary>
        /// Texts found between pairs of '$' in aliases and mapped templates; AcceptProperty also
        /// accepts names matching these.
        /// </summary>
        private HashSet<string> referredProps;

        /// <summary>
        /// Forms of the referred names with parenthesised parts turned into '*', kept only when
        /// they differ from the type that referenced them; exposed as CrossReferencedObjects.
        /// </summary>
        private HashSet<string> cachedReferredProps;

        /// <summary>
        /// Type to property names loaded as managed; their dotted sub-properties are not added
        /// again to requiredProps.
        /// </summary>
        private Dictionary<string, HashSet<string>> managedObjects;

        /// <summary>
        /// Type to required property names; a type whose pattern gave no usable property name keeps
        /// an empty set.
        /// </summary>
        private Dictionary<string, HashSet<string>> requiredProps;

        #region Used properties for optimization

        /// <summary>
        /// Memoized ReportProperty results, one dictionary per forAdd value, because additions add
        /// the omitAddedProps test.
        /// </summary>
        private Dictionary<string, bool> reportProperties;
        private Dictionary<string, bool> reportPropertiesAdd;

        /// <summary>
        /// Memoized AcceptProperty results keyed by name.
        /// </summary>
        private Dictionary<string, bool> acceptProperties;

        /// <summary>
        /// Patterns marked with a leading '^' in the listing.
        /// </summary>
        private HashSet<string> firstOrderProps;

        #endregion

        #endregion

        /// <summary>
        /// Rename key pattern to value; fn_RearrangeKeysProps uses them to group properties into
        /// nested tables.
        /// </summary>
        private Dictionary<string, string> renames;
        /// <summary>
        /// Rules from the notation file: the first element is matched against type.property, the
        /// second, when not null, names a property whose value starts the merged detail, then the
        /// extra keys, the name template and the value template.
        /// </summary>
        private List<(string baseObjectType, string replenishedObjectType, IEnumerable<string> listOfProperties, string firstPropertyValue, string secondPropertyValue)> mergeObejctsWithNotation;

        /// <summary>
        /// The path and flag fields are set before LoadObjectsList because loading reads
        /// ConfigPath, DataPath and FilterSnapshot.
        /// </summary>
        public CRVMObjectHandler(bool isSit,
            string configPath,
            string dataPath,
            bool filterSnapshot = false,
            bool filterPrincipals = false,
            Action<string> healthProvider = null)
        {
            this.configPath = configPath;
            this.dataPath = dataPath;
            this.setFilterSnapshot(filterSnapshot);
            this.setFilterPrincipals(filterPrincipals);
            this.healthProvider = healthProvider;

            this.LoadObjectsList(isSit);
        }

        public bool FilterSnapshot => this.filterSnapshot;

        private void setFilterSnapshot(bool value) => this.filterSnapshot = value;

        public bool FilterPrincipals => this.filterPrincipals;

        private void setFilterPrincipals(bool value) => this.filterPrincipals = value;

        public string ConfigPath => this.configPath;

        public string DataPath => this.dataPath;

        /// <summary>
        /// Empties the AcceptProperty memo and the non-add ReportProperty memo, so later calls
        /// recompute against the current tables.
        /// </summary>
        public void ClearCaches()
        {
            this.acceptProperties.Clear();
            this.reportProperties.Clear();
        }

        public HashSet<string> Props => this.props;

        public Hashtable FriendlyProps => this.friendlyProps;

        public Hashtable PropTypes => this.propTypes;

        public HashSet<string> OmitProps => this.omitProps;

        public Hashtable StrongOmitProps => this.strongOmitProps;

        public Hashtable StrongFriendlyProps => this.strongFriendlyProps;

        public Hashtable StrongOmitObjects => this.strongOmitObjects;

        public List<DependentProps> DependentProps => this.dependentProps;

        public HashSet<string> InvalidProps => this.invalidProps;

        public Dictionary<string, HashSet<string>> RequiredProps => this.requiredProps;

        public Dictionary<string, HashSet<string>> ManagedObjectsProperties => this.managedObjects;

        public HashSet<string> CrossReferencedObjects => this.cachedReferredProps;

        public HashSet<string> FirstOrderProps => this.firstOrderProps;

        public HashSet<string> KeepProps => this.keepProps;

        /// <summary>
        /// Count of invalidProps right after loading; StoreCachedLists compares against it to
        /// decide whether to rewrite the cache file.
        /// </summary>
        private int prevCachedObjectProperties;

        /// <summary>
        /// Rebuilds each table from scratch, so a second call discards earlier rules and memoized
        /// results. Files are read in a fixed order; a missing or unreadable file is logged and its
        /// table keeps whatever was read before the failure. The one failure that also turns
        /// FilterSnapshot off is a failure of the default resource.
        /// </summary>
        public void LoadObjectsList(bool isSit)
        {
            StreamReader streamReader = null;

            // Most tables use StringComparer.OrdinalIgnoreCase, so later lookups and duplicate
            // checks ignore case.
            this.props = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            this.friendlyProps = new Hashtable(StringComparer.OrdinalIgnoreCase);
            this.propTypes = new Hashtable(StringComparer.OrdinalIgnoreCase);
            this.referredProps = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            this.acceptProperties = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            this.reportProperties = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            this.reportPropertiesAdd = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            this.invalidProps = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            this.cachedReferredProps = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            this.managedObjects = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
            this.requiredProps = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
            this.firstOrderProps = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            this.keepProps = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            this.strongFriendlyProps = new Hashtable(StringComparer.OrdinalIgnoreCase);
            this.strongOmitObjects = new Hashtable(StringComparer.OrdinalIgnoreCase);
            this.strongOmitProps = new Hashtable(StringComparer.OrdinalIgnoreCase);
            this.mappedProps = new Hashtable(StringComparer.OrdinalIgnoreCase);
            this.renames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            this.omitProps = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            this.omitAddedProps = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            this.omitPropsUpgrade = new Dictionary<int, HashSet<string>>();
            this.dependentProps = new List<DependentProps>();

            this.mergeObejctsWithNotation = new List<(string baseObjectType, string replenishedObjectType, IEnumerable<string> listOfProperties, string firstPropertyValue, string secondPropertyValue)>();

            #region Default part of object handler initialization
            // Name of the file being read, shared with the parsing lambda so its warnings can name
            // the file.
            string loadingFn = null;
            // Messages passed to writeToConsole are collected here and also traced as warnings.
            List<string> healthWarnings = new List<string>();
            Action<string> writeToConsole = message =>
            {
                healthWarnings.Add(message);
                Trace.TraceWarning(message);
            };
            // Read initial property assignments
            Action<StreamReader> parsePropertiesListings = sr =>
            {
                do
                {
                    string trimedLine = sr.ReadLine().Trim();
                    if (!string.IsNullOrEmpty(trimedLine))
                    {
                        // Inside do/while, continue jumps to the EndOfStream test, so a skipped
                        // line does not end the loop.
                        if (trimedLine[0] == '#')
                            continue;

                        var commentStopIndex = trimedLine.IndexOf(@"//");
                        if (commentStopIndex != -1)
                            trimedLine = trimedLine.Substring(0, commentStopIndex);

                        // Without '=' the whole line is the name and there is no alias.
                        int posOfEquals = trimedLine.IndexOf("=");
                        if (posOfEquals == -1)
                            posOfEquals = trimedLine.Length;
                        // The first dot before '=' ends the type prefix; the object name is what
                        // lies between it and '='.
                        int stopPos = trimedLine.IndexOf(".", 0, posOfEquals);
                        string objectName = trimedLine.Substring(stopPos + 1, posOfEquals - stopPos - 1)
                            .Trim();

                        // An alias exists only when something follows '='; a line ending in '='
                        // gets null.
                        string alias = posOfEquals + 1 < trimedLine.Length
                            ? trimedLine.Substring(posOfEquals + 1)
                                .Trim()
                            : null;

                        bool firstOrder = false;
                        // '^' marks first-order and '~' keep-in-snapshot, checked in that order,
                        // so '^~' sets both while '~^' leaves '^' in the name.
                        if (objectName.StartsWith("^"))
                        {
                            firstOrder = true;
                            objectName = objectName.TrimStart(new char[] { '^' })
                                .TrimStart();
                        }

                        bool keepInSnapshot = false;
                        if (objectName.StartsWith("~"))
                        {
                            keepInSnapshot = true;
                            objectName = objectName.TrimStart(new char[] { '~' })
                                .TrimStart();
                        }

                        // The object part needs its own dot; a line with one dot, such as
                        // 'User.name', leaves just 'name' here and is skipped.
                        int posOfDot = objectName.IndexOf('.');
                        if (posOfDot == -1)
                        {
                            System.Diagnostics.Trace.TraceWarning(
                                $"{"The "}{Path.GetFileName(loadingFn)}{" line '"}{trimedLine}{"' specified incorrectly, skipping."}");
                            continue;
                        }

                        string objectTypeFilter = objectName.Substring(0, posOfDot);
                        // Surrounding parentheses are stripped to get a '|' list of types, and
                        // their presence is remembered so each filter is wrapped again.
                        string objectTypeMask = objectTypeFilter.Trim(new char[] { '(', ')' });
                        bool doRegex = objectTypeFilter.Length != objectTypeMask.Length;

                        // Without parentheses, 'User|Group.name' gives the filters 'User.name' and
                        // 'Group.name'.
                        foreach (string objectType in objectTypeMask.Split(new char[] { '|', }))
                        {
                            string finalObjectFilter = doRegex
                                ? "(" + objectType + ")" + objectName.Substring(posOfDot)
                                : objectType + objectName.Substring(posOfDot);

                            if (alias != null)
                            {
                                friendlyProps[finalObjectFilter] = alias;
                                // The alias is scanned for '$'-delimited names so the properties
                                // it refers to are accepted as well.
                                StoreReferredProperty(objectType, alias);
                            }

                            props.Add(finalObjectFilter);

                            if (firstOrder)
                                firstOrderProps.Add(finalObjectFilter);
                            if (keepInSnapshot)
                                keepProps.Add(finalObjectFilter);

                            // propTypes gets the text before the first dot, which is the type
                            // prefix of the line.
                            if (stopPos != -1)
                                propTypes[finalObjectFilter] = trimedLine.Substring(0, stopPos)
                                    .Trim();
                        }
                    }
                }
                while (!sr.EndOfStream);
            };

            #region Load main properties

            // Managed properties are loaded only when snapshot filtering is on; isSit selects
            // which embedded default resource is read.
            if (FilterSnapshot)
            {
                loadingFn = isSit
                    ? Prospector.DefaultDependents
                    : Prospector.DefaultProperties;

                try
                {
                    // Embedded resources are looked up by the namespace plus '.' plus the file
                    // name.
                    using (streamReader = new StreamReader(
                        GetType()
                            .Assembly.GetManifestResourceStream(GetType().Namespace + "." + loadingFn),
                        Encoding.UTF8))
                    {
                        do
                        {
                            // ReadLine returns null at end of stream, and ?. keeps that null away
                            // from Trim.
                            string trimedLine = streamReader.ReadLine()?.Trim();
                            // comment or empty
                            if (!string.IsNullOrEmpty(trimedLine) && trimedLine[0] != '#')
                                SetRequiredProperty(trimedLine, true);
                        }
                        while (!streamReader.EndOfStream);
                    }
                }
                catch (Exception ex)
                {
                    // Without the default list filtering is switched off, which also skips the
                    // final requiredProps pass at the end of loading.
                    Trace.TraceWarning($"{"Can't load "}{loadingFn}{". Exception: "}{ex.Message}{"\r\nContinue in critical mode."}");
                    this.setFilterSnapshot(false);
                }

                // Outside isSit an optional extra file in the config folder adds more managed
                // properties; a failure here leaves filtering on.
                if (!isSit)
                {
                    loadingFn = Path.Combine(this.ConfigPath, Prospector.ExtraPropertiesFile);

                    try
                    {
                        if (File.Exists(loadingFn))
                        {
                            using (streamReader = new StreamReader(loadingFn, Encoding.UTF8))
                            {
                                do
                                {
                                    string trimedLine = streamReader.ReadLine()?.Trim();
                                    // capture error comment or whitespace
                                    if (!string.IsNullOrEmpty(trimedLine) && trimedLine[0] != '#')
                                        SetRequiredProperty(trimedLine, true);
                                }
                                while (!streamReader.EndOfStream);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceWarning($"{"Skip loading "}{loadingFn}{". Exception: "}{ex.Message}{". Continue in critical mode."}");
                    }
                }
            }
            #endregion

            #region Load properties listing

            // The listing comes from an embedded resource when isSit is set and from the config
            // folder otherwise; failures only add a health warning.
            if (isSit)
            {
                loadingFn = Prospector.DefaultListing;

                try
                {
                    using (StreamReader listingReader = new StreamReader(
                               GetType()
                                   .Assembly.GetManifestResourceStream(GetType().Namespace + "." + loadingFn),
                               Encoding.UTF8))
                    {
                        parsePropertiesListings(listingReader);
                    }
                }
                catch (Exception)
                {
                    writeToConsole($"{"Unable load "}{Path.GetFileName(loadingFn)}{". The default schema report configuration will be used."}");
                }
            }
            else
            {
                loadingFn = Path.Combine(this.ConfigPath, Prospector.PropertiesListFile);
                try
                {
                    if (File.Exists(loadingFn))
                    {
                        using (streamReader = new StreamReader(loadingFn, Encoding.UTF8))
                        {
                            parsePropertiesListings(streamReader);
                        }
                    }
                    else writeToConsole($"{"Unable load "}{Path.GetFileName(loadingFn)}{". The default schema report configuration will be used."}");
                }
                catch (Exception ex)
                {
                    writeToConsole($"{"Exception loading "}{loadingFn}{": "}{ex.Message}{". The default schema report configuration will be used."}");
                }
            }
            #endregion
            #region Load object-properties mapping

            // The map file holds key=template lines with a dotted key; the part of the key before
            // its first dot is the type passed on when the template is scanned for referred names.
            loadingFn = Path.Combine(this.ConfigPath, Prospector.MapObjFile);
            try
            {
                if (File.Exists(loadingFn))
                {
                    using (streamReader = new StreamReader(loadingFn, Encoding.UTF8))
                    {
                        do
                        {
                            string trimmedLine = streamReader.ReadLine()
                                ?.Trim();
                            // capture error comment or whitespace
                            if (!string.IsNullOrEmpty(trimmedLine) && trimmedLine[0] != '#')
                            {
                                // The key is everything before the first '=' and the template
                                // everything after it, so a template may itself contain '='.
                                string key = trimmedLine.Substring(0, trimmedLine.IndexOf("="))
                                    .Trim();
                                int pointPos = key.IndexOf('.');
                                if (pointPos == -1)
                                {
                                    Trace.TraceWarning(
                                        $"{"The "}{Path.GetFileName(loadingFn)}{" line '"}{trimmedLine}{"' specified incorrectly, skipping."}");
                                    continue;
                                }

                                string typeName = key.Substring(0, pointPos);

                                string mappedValue = trimmedLine.Substring(trimmedLine.IndexOf("=") + 1)
                                    .Trim();

                                // A repeated key keeps the last template read.
                                mappedProps[key] = mappedValue;

                                this.StoreReferredProperty(typeName, mappedValue);
                            }
                        }
                        while (!streamReader.EndOfStream);
                    }
                }
                else
                    writeToConsole($"{"Unable load "}{Path.GetFileName(loadingFn)}{". Properties will not be mapped."}");
            }
            catch (Exception ex)
            {
                writeToConsole($"{"Exception loading "}{loadingFn}{": "}{ex.Message}{". Properties will not be mapped."}");
            }

            // Omit, upgrade, dependent, rename, notation and omitted-object rules are loaded only
            // outside isSit; isSit reads the collected-objects omit list instead.
            if (!isSit)
            {
                loadingFn = Path.Combine(ConfigPath, Prospector.OmittedProperties);
                try
                {
                    if (File.Exists(loadingFn))
                    {
                        using (streamReader = new StreamReader(loadingFn, Encoding.UTF8))
                        {
                            do
                            {
                                string trimmedLine = streamReader.ReadLine()
                                    ?.Trim();
                                // capture error comment or whitespace
                                if (!string.IsNullOrEmpty(trimmedLine) && trimmedLine[0] != '#')
                                    omitProps.Add(trimmedLine.Trim());
                            }
                            while (!streamReader.EndOfStream);
                        }
                    }
                    else
                        Trace.TraceWarning($"{"Unable load "}{Path.GetFileName(loadingFn)}{". No properties will be removed."}");
                }
                catch (Exception ex)
                {
                    writeToConsole($"{"Exception loading "}{loadingFn}{": "}{ex.Message}{". No properties will be removed."}");
                }

                // Each embedded resource whose name contains the upgrade template name contributes
                // the patterns of one version.
                var omitedDefaults = from resourceName in GetType()
                        .Assembly.GetManifestResourceNames()
                                     where resourceName.Contains(Prospector.OmitUpgradeTemplate)
                                     select resourceName;

                foreach (string resourceName in omitedDefaults)
                {
                    try
                    {
                        // The version is the first run of digits in the resource name, so a name
                        // containing '12' gives version 12; a name without digits makes int.Parse
                        // throw and that resource is skipped with a warning.
                        int version = int.Parse(Regex.Match(resourceName, @"\d+")
                            .Value);
                        using (var multilineStream = new StreamReader(
                            GetType()
                                .Assembly.GetManifestResourceStream(resourceName), Encoding.UTF8))
                        {
                            do
                            {
                                string trimmedLine = multilineStream.ReadLine()
                                    ?.Trim();
                                // capture error comment or whitespace
                                if (!string.IsNullOrEmpty(trimmedLine) && trimmedLine[0] != '#')
                                    SetOmitUpgradeProperty(version, trimmedLine);
                            }
                            while (!multilineStream.EndOfStream);
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceWarning($"{"Skip update compatibility schema "}{resourceName}{". Exception: "}{ex.Message}{". Automatic filtering will be ineffective."}");
                    }
                }

                // Patterns from this file exclude names only for additions, that is ReportProperty
                // with forAdd true.
                loadingFn = Path.Combine(ConfigPath, Prospector.OmittedUpgradeProperties);
                try
                {
                    if (File.Exists(loadingFn))
                    {
                        using (streamReader = new StreamReader(loadingFn, Encoding.UTF8))
                        {
                            do
                            {
                                string trimmedLine = streamReader.ReadLine()
                                    ?.Trim();
                                // capture error comment or whitespace
                                if (!string.IsNullOrEmpty(trimmedLine) && trimmedLine[0] != '#')
                                    omitAddedProps.Add(trimmedLine.Trim());
                            }
                            while (!streamReader.EndOfStream);
                        }
                    }
                    else
                        Trace.TraceWarning($"{"Unable load "}{Path.GetFileName(loadingFn)}{". All properties will be upgraded."}");
                }
                catch (Exception ex)
                {
                    writeToConsole($"{"Exception loading "}{loadingFn}{": "}{ex.Message}{". All properties will be upgraded."}");
                }

                #region Load properties which depend from others

                // Each line is 'property=value:dependent' with any '*' trimmed from the ends of
                // both halves; '*status=off:*power*' gives Property 'status', Value 'off' and
                // DependentProp 'power'.
                loadingFn = Path.Combine(ConfigPath, Prospector.OmitPropertiesOfObj);
                try
                {
                    if (File.Exists(loadingFn))
                    {
                        using (streamReader = new StreamReader(loadingFn, Encoding.UTF8))
                        {
                            do
                            {
                                string trimmedLine = streamReader.ReadLine()
                                    ?.Trim();
                                // capture error comment or whitespace
                                if (!string.IsNullOrEmpty(trimmedLine) && trimmedLine[0] != '#')
                                {
                                    string[] propertyValRel = trimmedLine.Split(new char[] { ':' });
                                    DependentProps dependentProperty = new DependentProps();
                                    dependentProperty.DependentProp = propertyValRel[1].Trim(new char[] { '*' });
                                    dependentProperty.Property = propertyValRel[0].Trim(new char[] { '*' })
                                        .Split(new char[] { '=' })[0];
                                    dependentProperty.Value = propertyValRel[0].Trim(new char[] { '*' })
                                        .Split(new char[] { '=' })[1];
                                    dependentProps.Add(dependentProperty);
                                }
                            }
                            while (!streamReader.EndOfStream);
                        }
                    }
                    else
                        Trace.TraceWarning($"{"Unable load "}{Path.GetFileName(loadingFn)}{". Dependent properties will be removed."}");
                }
                catch (Exception ex)
                {
                    writeToConsole($"{"Exception loading "}{loadingFn}{": "}{ex.Message}{". Dependent properties will be removed."}");
                }

                #endregion

                #region Load object's adjunction

                // Each line must split on '=' into exactly two parts with a non-blank left side;
                // an empty right side makes fn_RearrangeKeysProps build the group's property name
                // without a trailing dot.
                loadingFn = Path.Combine(this.ConfigPath, Prospector.ObjectRenames);
                try
                {
                    if (File.Exists(loadingFn))
                    {
                        using (streamReader = new StreamReader(loadingFn, Encoding.UTF8))
                        {
                            do
                            {
                                string trimmedLine = streamReader.ReadLine()
                                    ?.Trim();
                                // capture error comment or whitespace
                                if (!string.IsNullOrEmpty(trimmedLine) && trimmedLine[0] != '#')
                                {
                                    string[] objectsRenamesIn = trimmedLine.Split(new char[] { '=' });
                                    if (objectsRenamesIn.Length != 2 || string.IsNullOrEmpty(objectsRenamesIn[0].Trim()))
                                        Trace.TraceWarning($"{"The "}{Path.GetFileName(loadingFn)}{" line "}{trimmedLine}{" is malformed, skipping."}");
                                    else
                                        renames.Add(objectsRenamesIn[0].Trim(), objectsRenamesIn[1]?.Trim() ?? string.Empty);
                                }
                            }
                            while (!streamReader.EndOfStream);
                        }
                    }
                    else
                        Trace.TraceWarning($"{"Unable load "}{Path.GetFileName(loadingFn)}{". All omitted objects will be kept in the snapshot."}");
                }
                catch (Exception ex)
                {
                    writeToConsole($"{"Exception loading "}{loadingFn}{": "}{ex.Message}{". All omitted objects will be kept in the snapshot."}");
                }

                #endregion

                #region Configure the javelin

                // Lines look like 'key[, extra...] = first:second'. The first key is a pattern or
                // 'prefix:pattern'; the part after ':' (or the whole key) becomes the first tuple
                // element and the part before it the second, null without ':'. The other keys
                // become the listed properties, and the value splits at its first ':' into the
                // name and value templates, both of which must be non-empty.
                loadingFn = Path.Combine(this.ConfigPath, Prospector.HandleObjectWithNotation);

                try
                {
                    if (File.Exists(loadingFn))
                    {
                        using (streamReader = new StreamReader(loadingFn, Encoding.UTF8))
                        {
                            do
                            {
                                string trimmedLine = streamReader.ReadLine()
                                    ?.Trim();
                                if (string.IsNullOrEmpty(trimmedLine) || trimmedLine[0] == '#')
                                    continue;

                                string[] lineParts = trimmedLine.Split(new[] { '=' });

                                if (lineParts.Length != 2)
                                {
                                    Trace.TraceWarning($"{"The "}{Path.GetFileName(loadingFn)}{" line "}{trimmedLine}{" is malformed, skipping."}");
                                    continue;
                                }

                                // Keys are comma-separated and trimmed; Skip(1) later keeps all
                                // but the first.
                                var keyVarioations = lineParts[0].Trim().Split(new[] { ',' }).Select(x => x.Trim()).ToList();

                                if (keyVarioations.Count() == 0)
                                {
                                    Trace.TraceWarning($"{"The "}{Path.GetFileName(loadingFn)}{" line "}{trimmedLine}{" is malformed, skipping."}");
                                    continue;
                                }

                                var object1 = keyVarioations.First().Split(':');
                                string mergedObject = object1.Length > 1 ? object1[1] : object1[0];
                                string baseObject = object1.Length > 1 ? object1[0] : null;

                                string internalValue = lineParts[1].Trim();

                                int splittingPoint = internalValue.IndexOf(':');
                                if (splittingPoint != -1)
                                {
                                    // The name template is the part before the first ':' and the
                                    // value template the rest.
                                    var firstProp = internalValue.Substring(0, splittingPoint).Trim();
                                    splittingPoint = Math.Min(splittingPoint, internalValue.Length - 2);
                                    var secondProp = internalValue.Substring(splittingPoint + 1, internalValue.Length - splittingPoint - 1).Trim();

                                    if (!string.IsNullOrEmpty(firstProp) && !string.IsNullOrEmpty(secondProp))
                                    {
                                        mergeObejctsWithNotation.Add(
                                            (mergedObject, baseObject, keyVarioations.Skip(1), firstProp, secondProp));
                                        continue;
                                    }
                                }

                                Trace.TraceWarning($"{"The "}{Path.GetFileName(loadingFn)}{" line "}{trimmedLine}{" is malformed, skipping."}");
                            }
                            while (!streamReader.EndOfStream);
                        }
                    }
                    else
                        TraceHelper.TraceVerbose($"{"Unable load "}{Path.GetFileName(loadingFn)}{". All omitted objects will be kept in the snapshot."}");
                }
                catch (Exception ex)
                {
                    writeToConsole($"{"Exception loading "}{loadingFn}{": "}{ex.Message}{". All omitted objects will be kept in the snapshot."}");
                }

                #endregion


                // Each non-comment line of the omitted-objects file is passed to
                // OmitStoreHelper.ParseLine.
                loadingFn = Path.Combine(ConfigPath, Prospector.OmittedObjects);
                try
                {
                    if (File.Exists(loadingFn))
                    {
                        bool msgWritten = false;
                        using (streamReader = new StreamReader(loadingFn, Encoding.UTF8))
                        {
                            do
                            {
                                string trimmedLine = streamReader.ReadLine()
                                    ?.Trim();
                                // capture error comment or whitespace
                                if (!string.IsNullOrEmpty(trimmedLine) && trimmedLine[0] != '#')
                                    msgWritten &= OmitStoreHelper.ParseLine(trimmedLine, false, true);
                            }
                            while (!streamReader.EndOfStream);
                        }

                        if (msgWritten)
                            writeToConsole($"{"The "}{Path.GetFileName(loadingFn)}{" line contains invalid format! "}");
                    }
                    else
                        Trace.TraceWarning($"{"Unable load "}{Path.GetFileName(loadingFn)}{". All objects will be omited. All objects will be omitted from the snapshot."}");
                }
                catch (Exception ex)
                {
                    writeToConsole($"{"Exception loading "}{loadingFn}{": "}{ex.Message}{". All objects will be omitted from the snapshot."}");
                }
            }
            else
            {
                // In isSit mode the collected-object omit rules go to OmitCollectHelper; lines it
                // rejects are traced, and CorrectOmitList runs once after the whole file has been
                // read.
                loadingFn = Path.Combine(ConfigPath, Prospector.OmittedCollectedObjects);
                try
                {
                    if (File.Exists(loadingFn))
                    {
                        using (streamReader = new StreamReader(loadingFn, Encoding.UTF8))
                        {
                            do
                            {
                                string trimmedLine = streamReader.ReadLine()
                                    .Trim();
                                // capture error comment or whitespace
                                if (!string.IsNullOrEmpty(trimmedLine) && trimmedLine[0] != '#'
                                                                       && !OmitCollectHelper.ParseLine(trimmedLine, false, true))
                                    Trace.TraceWarning($"{"The "}{Path.GetFileName(loadingFn)}{" line '"}{trimmedLine}{"' specified incorrectly, skipping."}");
                            }
                            while (!streamReader.EndOfStream);
                        }

                        OmitCollectHelper.CorrectOmitList();
                    }
                    else
                        TraceHelper.TraceVerbose($"{"AD onjects will not be omited."}");
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning($"{"Unable load "}{loadingFn}{": "}{ex.Message}");
                }
            }

            #endregion

            #region Load additional unmapped objects

            // The cached unmapped-object list lives in the data folder; a missing file is silent,
            // and read errors are traced only outside isSit.
            loadingFn = Path.Combine(DataPath, Prospector.CachedUnmappedObjects);
            try
            {
                if (File.Exists(loadingFn))
                {
                    using (streamReader = new StreamReader(loadingFn, Encoding.UTF8))
                    {
                        do
                        {
                            string mappedVal = streamReader.ReadLine()
                                ?.Trim();
                            if (!string.IsNullOrEmpty(mappedVal))
                                invalidProps.Add(mappedVal);
                        }
                        while (!streamReader.EndOfStream);
                    }
                }
            }
            catch (Exception ex)
            {
                if (!isSit)
                    Trace.TraceWarning($"{"Unable load "}{loadingFn}{": "}{ex.Message}{". All objects will be collected too."}");
            }

            // Remembered so StoreCachedLists writes the cache only when the count has changed.
            this.prevCachedObjectProperties = invalidProps.Count;

            #endregion

            #endregion

            // Listed and referred patterns go into requiredProps last, after the managed lists, so
            // SetRequiredProperty can skip sub-properties already covered by a managed property.
            // FilterSnapshot is read again because a failed default resource turns it off.
            if (FilterSnapshot)
            {
                // All with a lambda that returns true visits every element, acting as a foreach.
                this.props.All(prop =>
                {
                    this.SetRequiredProperty(prop, false);
                    return true;
                });

                this.referredProps.All(prop =>
                {
                    this.SetRequiredProperty(prop, false);
                    return true;
                });
            }

        }


        /// <summary>
        /// Rewrites the cache file with invalidProps, one name per line, when the count differs
        /// from the one read at load; File.CreateText replaces earlier content, and write failures
        /// are only traced.
        /// </summary>
        public void StoreCachedLists()
        {
            if (this.prevCachedObjectProperties != this.invalidProps.Count)
            {
                Trace.TraceInformation(
                    string.Format("{0} objects mapped ({1} before).", this.invalidProps.Count, this.prevCachedObjectProperties));

                string cacheFn = Path.Combine(DataPath, Prospector.CachedUnmappedObjects);
                try
                {
                    using (StreamWriter sw = File.CreateText(cacheFn))
                    {
                        this.invalidProps.All(
                            line =>
                                {
                                    sw.WriteLine(line);
                                    return true;
                                });
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning($"{"Unable to write on "}{cacheFn}{": "}{ex.Message}{". Skipping."}");
                }
            }
        }

        #region Object properties definition methods

        /// <summary>
        /// The regex's two groups become the object type and the property name. As a managed
        /// property the name is recorded in managedObjects; it is then added to requiredProps
        /// unless it is empty or '*', in which case only the type entry remains. A non-managed name
        /// starting with a managed property plus '.' is not added, but only when the type already
        /// had a requiredProps entry.
        /// </summary>
        public void SetRequiredProperty(string propPattern, bool isManagedObjectsProperties = false)
        {
            Match match = Regex.Match(propPattern, @"^(.+?).(.*)");

            if (match.Groups.Count > 2)
            {
                string objectType = match.Groups[1].Value.Trim();
                string propertyName = match.Groups[2].Value.Trim();

                HashSet<string> objectProperties;
                if (isManagedObjectsProperties)
                {
                    if (!managedObjects.TryGetValue(objectType, out objectProperties))
                    {
                        // Managed names are added before the trailing-dot trim applied further
                        // down.
                        managedObjects[objectType] = objectProperties = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    }

                    if (propertyName != string.Empty && propertyName != "*")
                        objectProperties.Add(propertyName);
                }

                if (!requiredProps.TryGetValue(objectType, out objectProperties))
                {
                    this.requiredProps[objectType] = objectProperties = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                }
                else
                {
                    // With managed 'disk' on a type, a later non-managed 'disk.size' is dropped
                    // while 'diskSize' is kept, because only the prefix 'disk.' counts.
                    if (!isManagedObjectsProperties && managedObjects.TryGetValue(objectType, out var objectTypeProperties) &&
                        objectTypeProperties.Any(str => propertyName.StartsWith($"{str}.")))
                    {
                        return;
                    }
                }

                // Trailing dots are trimmed so 'disk.' and 'disk' are stored alike.
                propertyName = propertyName.TrimEnd('.');
                if (propertyName != string.Empty && propertyName != "*")
                    objectProperties.Add(propertyName);
            }
        }

        /// <summary>
        /// Collects each name written between a pair of '$' into referredProps, after collapsing a
        /// $SCHEME{...} part, greedily up to the last '}', into a single '$'. For '$Group.name$'
        /// referenced from type 'User', referredProps gets 'Group.name' and, since that differs
        /// from 'User', cachedReferredProps gets it too; '$(x).name$' yields '*.name' there.
        /// </summary>
        public void StoreReferredProperty(string typeName, string mappedValue)
        {
            mappedValue = Regex.Replace(mappedValue, @"\$SCHEME\{.*\}", "$");

            foreach (Match reableMatch in Regex.Matches(mappedValue, @"\$(.*?)\$"))
            {

                var fetchedMatch = reableMatch;

                if (fetchedMatch.Groups.Count <= 1)
                    continue;

                string typedKey = fetchedMatch.Groups[1].Value;

                this.referredProps.Add(typedKey);

                // Parenthesised parts become '*', turning a regex-style type into a wildcard.
                string objectType = Regex.Replace(typedKey, @"\(.*?\)", "*");

                if (!string.IsNullOrEmpty(objectType) && !objectType.Equals(typeName, StringComparison.OrdinalIgnoreCase))
                    this.cachedReferredProps.Add(objectType);
            }
        }

        /// <summary>
        /// Adds one pattern to the set of a version, creating the set on first use; duplicates
        /// collapse ignoring case.
        /// </summary>
        public void SetOmitUpgradeProperty(int version, string propPattern)
        {
            if (!this.omitPropsUpgrade.TryGetValue(version, out var excludedPropertiesOrTypes))
            {
                this.omitPropsUpgrade.Add(
                            version,
                            excludedPropertiesOrTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase));
            }

            excludedPropertiesOrTypes.Add(propPattern);
        }
        #endregion

        /// <summary>
        /// Returns each text found between a Void marker and the following Hold marker, scanning
        /// left to right; it stops at the first missing marker, and null or empty input gives an
        /// empty list. The name is taken from one character after where the Void marker begins.
        /// </summary>
        public List<string> ParsePropertyNames(string str)
        {
            List<string> res = new List<string>();

            if (string.IsNullOrEmpty(str))
                return res;

            while (true)
            {
                int posa = str.IndexOf(CRVMObject.Void);
                if (posa == -1)
                    break;
                int posb = str.IndexOf(CRVMObject.Hold);
                if (posb == -1)
                    break;
                res.Add(str.Substring(posa + 1, posb - posa - 1));
                // Cutting the string after the Hold marker lets the next pass find the next pair.
                str = str.Substring(posb + 1);
            }

            return res;
        }

        #region Properties remapping methods

        /// <summary>
        /// Takes the first friendlyProps pattern matching propname, fills index placeholders from
        /// the list IsInWildcards2 filled, then replaces each marked name with the value from the
        /// first non-null object that has that property. A marked name ending in '?' that no object
        /// has becomes CRVMObject.Null; other unresolved names stay marked. Hashtable enumeration
        /// order is not defined, so with overlapping patterns the alias chosen is not fixed.
        /// Without an alias match, a propname containing markers is resolved directly; otherwise
        /// null is returned.
        /// </summary>
        public string MapPropertyName(CRVMObject[] crvmObjList, string propname)
        {
            List<string> propertiesIncluded;
            string mappedValue = null;

            foreach (DictionaryEntry htelFr in friendlyProps)
            {
                propertiesIncluded = new List<string>();

                if (!AD_Utils.IsInWildcards2(propname, htelFr.Key.ToString(), propertiesIncluded, true))
                    continue;

                mappedValue = htelFr.Value.ToString();
                mappedValue = fn_MapValues(mappedValue, propertiesIncluded);
                propertiesIncluded = ParsePropertyNames(mappedValue);

                foreach (string decoratedMatch in propertiesIncluded)
                {
                    // The '?' suffix only marks the name as optional and is stripped before the
                    // lookup.
                    string nonFeylName = decoratedMatch.TrimEnd(new [] { '?' });
                    string typedPropName = nonFeylName.Substring(decoratedMatch.IndexOf('.') + 1);

                    var crvmObj = crvmObjList.FirstOrDefault(o =>
                        o != null && o.m_arrProps.ContainsKey(typedPropName));
                    if (crvmObj != null)
                    {
                        mappedValue = mappedValue.Replace(
                            CRVMObject.Void + decoratedMatch + CRVMObject.Hold,
                            ((CRVMProp)crvmObj.m_arrProps[typedPropName]).m_value.ToString());
                    }
                    else if (nonFeylName.Length != decoratedMatch.Length)
                        mappedValue = mappedValue.Replace(CRVMObject.Void + decoratedMatch + CRVMObject.Hold, CRVMObject.Null);
                }
                // Only the first matching alias is used.
                break;
            }

            if (mappedValue == null && propname.Contains(CRVMObject.Void))
                mappedValue = fn_MapValuesInPropName(crvmObjList, propname);

            return mappedValue;
        }

        /// <summary>
        /// Replaces each marked name with the value of the property named after its first dot,
        /// taken from the first non-null object that has it; names no object has stay as they are.
        /// </summary>
        private string fn_MapValuesInPropName(CRVMObject[] crvmObjList, string valueToMap)
        {
            string resStr = valueToMap;
            foreach (string typedPropName in ParsePropertyNames(valueToMap))
            {
                string propName = typedPropName.Substring(typedPropName.IndexOf('.') + 1);

                var crvmObj = crvmObjList.FirstOrDefault(o => o != null && o.m_arrProps.ContainsKey(propName));
                if (crvmObj == null)
                    continue;

                resStr = resStr.Replace(
                    CRVMObject.Void + typedPropName + CRVMObject.Hold,
                    ((CRVMProp)crvmObj.m_arrProps[propName]).m_value.ToString());
            }

            return resStr;
        }

        /// <summary>
        /// Replaces each placeholder made of the Void marker, the index i and the Hold marker with
        /// entry i; with entries 'User' and 'name', the placeholders for 0 and 1 become 'User' and
        /// 'name'.
        /// </summary>
        private string fn_MapValues(string strictMapping, IList<string> propertiesIncluded)
        {
            for (int i = 0; i < propertiesIncluded.Count; i++)
            {
                strictMapping =
                    strictMapping.Replace(CRVMObject.Void + i.ToString() + CRVMObject.Hold, propertiesIncluded[i]);
            }

            return strictMapping;
        }

        /// <summary>
        /// Returns the type of the last matching pattern in enumeration order, because the loop
        /// does not break, or 'String' when none matches.
        /// </summary>
        public string MapPropertyType(string proptype)
        {
            string typeMapped = "String";

            foreach (DictionaryEntry htelFr in this.propTypes)
            {
                var currentFriendlyName = htelFr.Key;

                if (!AD_Utils.IsInWildcards2(
                        proptype,
                        currentFriendlyName.ToString(),
                        null,
                        true))
                    continue;

                typeMapped = htelFr.Value.ToString();

            }

            return typeMapped;
        }

        /// <summary>
        /// Removes every remaining marked name and leaves the text around it.
        /// </summary>
        private string fn_StripUnmappedValues(string valueToMap)
        {
            string strRes = valueToMap;
            foreach (string typedPropName in ParsePropertyNames(valueToMap))
            {
                strRes = strRes.Replace(
                    CRVMObject.Void + typedPropName + CRVMObject.Hold,
                    string.Empty);
            }

            return strRes;
        }

        /// <summary>
        /// Maps value through mappedProps with a fresh set of used patterns. No match returns
        /// short_value; a match has unresolved names stripped, and if that turns a non-empty result
        /// into an empty one, short_value is returned instead, as for a template that was a single
        /// unresolved name.
        /// </summary>
        public string MapPropertyValueAndStripUnmapped(CRVMObject obj, string value, string short_value, Hashtable confinfo)
        {
            string mappingResult = fn_MapPropValue(obj, value, short_value, confinfo, new HashSet<string>());
            if (mappingResult == null) // nothing mapped
            {
                mappingResult = short_value;
            }
            else // value mapped
            {
                int totalLen = mappingResult.Length;
                mappingResult = fn_StripUnmappedValues(mappingResult);
                if (string.IsNullOrEmpty(mappingResult))
                {
                    if (totalLen > mappingResult.Length)
                        mappingResult = short_value;
                }
            }

            return mappingResult;
        }

        /// <summary>
        /// Expands the first mappedProps pattern that matches str and has not been used yet in this
        /// call chain; mappedPatrtnsTbl records the used patterns, so each is expanded at most once
        /// and recursion ends. The Registered marker becomes short_value and index placeholders the
        /// captures; each marked name is then resolved from obj, mapping its value recursively, or
        /// else from confinfo. Returns null when no unused pattern matches.
        /// </summary>
        private string fn_MapPropValue(CRVMObject obj,
            string str,
            string short_value,
            Hashtable confinfo,
            HashSet<string> mappedPatrtnsTbl)
        {
            List<string> propMatches;
            string strRes = null;
            foreach (DictionaryEntry htelConv in this.mappedProps)
            {
                propMatches = new List<string>();

                if (!AD_Utils.IsInWildcards2(str, htelConv.Key.ToString(), propMatches, true))
                    continue;

                // A pattern already used is passed over and the search goes on with the next one.
                if (mappedPatrtnsTbl.Add(htelConv.Key.ToString()))
                {
                    string valueToMap = htelConv.Value.ToString();
                    int index = 0;
                    strRes = valueToMap.Replace(CRVMObject.Registered, short_value);
                    foreach (string match in propMatches)
                    {
                        strRes = strRes.Replace(CRVMObject.Void + index.ToString() + CRVMObject.Hold, match);
                        ++index;
                    }

                    propMatches = ParsePropertyNames(strRes);
                    foreach (string match in propMatches)
                    {
                        var propName = match.Substring(match.IndexOf('.') + 1);
                        if (obj.m_arrProps.ContainsKey(propName))
                        {
                            string principalValue = ((CRVMProp)obj.m_arrProps[propName]).m_value.ToString();
                            // The recursive lookup string is the marked name, '/', and the raw
                            // value; a null result keeps the raw value.
                            string principalMapping = fn_MapPropValue(
                                obj,
                                match + '/' + principalValue,
                                principalValue,
                                confinfo,
                                mappedPatrtnsTbl);
                            principalValue = principalMapping ?? principalValue;
                            strRes = strRes.Replace(CRVMObject.Void + match + CRVMObject.Hold, principalValue);
                        }
                        else
                        {
                            // Without the property on obj, confinfo, as built by
                            // BuildConfigurationInfo (type to guid-keyed objects), is searched
                            // with a case-insensitive type comparison.
                            if (confinfo != null)
                            {
                                string objType = match.Substring(0, match.IndexOf('.'));
                                foreach (object ht in confinfo.Keys)
                                {
                                    if (ht.ToString()
                                            .ToUpper()
                                        == objType.ToUpper())
                                    {
                                        Dictionary<string, CRVMObject> objtbl = (Dictionary<string, CRVMObject>)confinfo[ht];
                                        foreach (CRVMObject obIfo in objtbl.Values)
                                        {
                                            if (obIfo.m_arrProps.ContainsKey(propName))
                                            {
                                                // Here the whole result is replaced by the value
                                                // found, or by its mapping, rather than only the
                                                // marked name, and the first object having the
                                                // property wins.
                                                strRes = ((CRVMProp)obIfo.m_arrProps[propName]).m_value;
                                                string nestedMapping = fn_MapPropValue(
                                                    obIfo,
                                                    obIfo.Type + '/' + propName + '/' + strRes,
                                                    strRes,
                                                    confinfo,
                                                    mappedPatrtnsTbl);
                                                if (!string.IsNullOrEmpty(nestedMapping))
                                                    strRes = nestedMapping;
                                                break;
                                            }
                                        }

                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // Only one pattern is expanded per call.
                    break;
                }
            }

            return strRes;
        }
        #endregion

        #region Object verification methods

        /// <summary>
        /// A name is accepted when it matches any listed pattern or any referred name; the answer
        /// is memoized per name until ClearCaches.
        /// </summary>
        public bool AcceptProperty(string name)
        {
            if (acceptProperties.TryGetValue(name, out bool retVal))
                return retVal;

            retVal = props.Any(optionalProp => IsMatch(name, optionalProp));
            retVal = retVal || referredProps.Any(referredProp => IsMatch(name, referredProp));

            acceptProperties.Add(name, retVal);

            return retVal;
        }

        /// <summary>
        /// A name is reported when it matches no omit pattern, for additions also no added-omit
        /// pattern, and at least one listed pattern; results are memoized in the dictionary chosen
        /// by forAdd.
        /// </summary>
        public bool ReportProperty(string name, bool forAdd)
        {
            bool retVal = false;
            // && binds tighter than ||, so each memo is consulted only for its own forAdd value.
            if (!forAdd && reportProperties.TryGetValue(name, out retVal) ||
                forAdd && reportPropertiesAdd.TryGetValue(name, out retVal))
                return retVal;

            retVal = !omitProps.Any(omitedProp => IsMatch(name, omitedProp));
            retVal = retVal && (!forAdd || !omitAddedProps.Any(omitAddedProp => IsMatch(name, omitAddedProp)));
            retVal = retVal && props.Any(reportedProp => IsMatch(name, reportedProp));

            if (forAdd)
                reportPropertiesAdd.Add(name, retVal);
            else
                reportProperties.Add(name, retVal);

            return retVal;
        }

        /// <summary>
        /// Exact, case-insensitive membership only; wildcards in omitProps have no effect here.
        /// </summary>
        public bool ReportObject(string objectType)
        {
            return !this.OmitProps.Contains(objectType);
        }

        /// <summary>
        /// Checks the upgrade patterns of each version after minVersion up to and including
        /// maxVersion, so 3 and 5 check versions 4 and 5. Returns true at the first match, and
        /// false when minVersion is not below maxVersion.
        /// </summary>
        public bool OmitUpgrade(string objectTypeOrProp, int minVersion, int maxVersion)
        {
            for (int nextVersion = minVersion + 1; nextVersion <= maxVersion; nextVersion++)
            {
                if (omitPropsUpgrade.TryGetValue(nextVersion, out var excludedPropertiesOrTypes))
                {
                    if (excludedPropertiesOrTypes.Any(excludedProp => IsMatch(objectTypeOrProp, excludedProp)))
                    {
                        System.Diagnostics.Trace.TraceInformation(
                            $"{objectTypeOrProp}{" omited for legacy version "}{nextVersion}{"."}");
                        return true;
                    }
                }
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Overload that discards the stop index.
        /// </summary>
        public static bool IsMatch(string value, string pattern, bool omitbrackets = true) =>
            IsMatch(value, pattern, omitbrackets, out _);

        /// <summary>
        /// Case-insensitive glob match where '*' matches any run and '?' one character; with
        /// omitbrackets the pattern's parentheses are removed first, so '(User).name' matches like
        /// 'User.name'. With matchPerPattern, a fully used pattern suffices: 'user.name.first'
        /// against 'user.name' returns true with stopIndex 9, where matching stopped.
        /// </summary>
        public static bool IsMatch(string value, string pattern, bool omitbrackets, out int stopIndex, bool matchPerPattern = false)
        {
            value = value.ToLowerInvariant();
            pattern = pattern.ToLowerInvariant();

            if (omitbrackets)
            {
                pattern = pattern.Replace("(", string.Empty);
                pattern = pattern.Replace(")", string.Empty);
            }

            int iVal = 0, iPat = 0, iStar = 0, iVStar = 0;
            for (; iVal < value.Length; )
            {
                if (iPat < pattern.Length && pattern[iPat] == '*')
                {
                    ++iPat;
                    // A trailing star matches the rest, so stopIndex is the full value length.
                    if (iPat >= pattern.Length)
                    {
                        stopIndex = value.Length;
                        return true;
                    }

                    // iStar is the pattern index just after the last star; it is at least 1 once
                    // set, so 0 means no star seen.
                    iStar = iPat;
                    iVStar = iVal + 1;
                }
                else if (iPat < pattern.Length && (pattern[iPat] == value[iVal] || pattern[iPat] == '?'))
                {
                    ++iPat;
                    ++iVal;
                }
                else
                {
                    if (matchPerPattern && iPat >= pattern.Length)
                    {
                        stopIndex = iVal;
                        return true;
                    }

                    // With no star seen and nothing consumed there is nothing to backtrack to.
                    if (iStar == 0 && iPat == 0)
                        break;
                    // Backtrack: restart the pattern after the last star, or at its start when
                    // there was none, and let the star absorb one more value character.
                    iPat = iStar;
                    iVal = iVStar++;
                }
            }

            // Stars left at the end of the pattern match an empty remainder.
            for (; iPat < pattern.Length && pattern[iPat] == '*'; ++iPat)
            {
            }

            stopIndex = iVal;

            // The match holds only if the whole pattern was used; stopIndex is where scanning of
            // value stopped.
            return iPat >= pattern.Length;
        }

        #region object customization
        /// <summary>
        /// Adds the target name of each ';'-separated line as a key with a null value. The target
        /// is the second field, or the third when the second is '*'. Lines with fewer than two
        /// fields, or whose first field equals Derived or FilterLabel, are skipped, and a line that
        /// throws is ignored. Regex fragments are turned into plain names: 'code;User\.name\.\*'
        /// adds 'User.name'.
        /// </summary>
        private static void fn_AdjustPropertiesAndObjects(List<string> setOfproperties, Hashtable configuredObjects)
        {
            string[] propertyDefMappedObj2Obj = default;

            for (int i = 0; i < setOfproperties.Count; i++)
            {
                try
                {
                    string[] lineOfEdits = setOfproperties[i].Split(new char[] { ';' });

                    if (lineOfEdits.Length < 2)
                        continue;
                    propertyDefMappedObj2Obj = lineOfEdits;

                    string mappingCode = propertyDefMappedObj2Obj[0];
                    string optionalMapTargetProp = propertyDefMappedObj2Obj[1];
                    if (optionalMapTargetProp == "*")
                        optionalMapTargetProp = propertyDefMappedObj2Obj[2];

                    if (mappingCode == CRVMObject.Derived ||
                        mappingCode == CRVMObject.FilterLabel)
                        continue;

                    optionalMapTargetProp = optionalMapTargetProp.Replace("(.*)", string.Empty);
                    optionalMapTargetProp = optionalMapTargetProp.Replace(@"\.\*", string.Empty);
                    optionalMapTargetProp = optionalMapTargetProp.Replace(@"\.", ".");
                    configuredObjects[optionalMapTargetProp] = null;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Reads a snapshot file, one object per line, into a table from object type to a
        /// guid-keyed dictionary of objects; a missing file yields an empty table. The names passed
        /// to FillFields combine the listed patterns, the targets from the three files next to the
        /// executable and the two default principal values.
        /// </summary>
        public Hashtable BuildConfigurationInfo(string snapShotFile)
        {
            // This table uses the default comparer, so object types are keyed case-sensitively,
            // unlike the other tables.
            Hashtable collectedObjects = new Hashtable();
            if (!File.Exists(snapShotFile))
                return collectedObjects;

            Trace.TraceInformation(" completed");
            Hashtable presentObjTypes = new Hashtable(StringComparer.OrdinalIgnoreCase);
            Hashtable alreadyMappedObjects = new Hashtable(StringComparer.OrdinalIgnoreCase);

            foreach (string objName in Props)
                presentObjTypes.Add(objName, 1);

            fn_AdjustPropertiesAndObjects(
                new List<string>(fn_ReadPreservedProps(Prospector.SkipCrvmFileName)),
                presentObjTypes);
            fn_AdjustPropertiesAndObjects(
                new List<string>(fn_ReadPreservedProps(Prospector.MapCrvmFileName)),
                presentObjTypes);
            fn_AdjustPropertiesAndObjects(
                new List<string>(fn_ReadPreservedProps(Prospector.JavelinFileName)),
                presentObjTypes);

            presentObjTypes.Add(Prospector.DefaultPrincipalValues[0], 1);
            presentObjTypes.Add(Prospector.DefaultPrincipalValues[1], 1);

            // open snapshot file
            using (StreamReader streamReader = new StreamReader(snapShotFile, Encoding.Default))
            {
                Trace.TraceInformation(
                    $"{"Reading information about objects from "}{snapShotFile}{", size "}{streamReader.BaseStream.Length}{" ..."}");

                long capturedObjects = 0;

                for (; ;)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // read a line
                    string line = streamReader.ReadLine();
                    if (line == null)
                        break;

                    // alreadyMappedObjects is one table shared by every line of the file.
                    CRVMObject obj = new CRVMObject(line);
                    obj.FillFields(presentObjTypes, alreadyMappedObjects, null);

                    // A type's dictionary is created with its first object; Dictionary.Add then
                    // throws on a guid repeated within a type, ending the read with an exception.
                    if (!collectedObjects.Contains(obj.m_strObjectType))
                    {
                        Dictionary<string, CRVMObject> objs = new Dictionary<string, CRVMObject>(200);
                        collectedObjects[obj.m_strObjectType] = objs;
                    }

                    ((Dictionary<string, CRVMObject>)collectedObjects[obj.m_strObjectType]).Add(obj.m_guid, obj);
                    capturedObjects++;
                }

                Trace.TraceInformation($"{"Loaded "}{capturedObjects}{" objects."}");
            }

            return collectedObjects;
        }

        #region skip maps of fields

        /// <summary>
        /// For each line with at least two ';' fields, stores the last non-blank field, untrimmed,
        /// as a key with a null value.
        /// </summary>
        private static void fn_ParsePreservedProps(string snpobjectName, Hashtable skipObj)
        {
            foreach (var objectValues in fn_ReadPreservedProps(snpobjectName))
            {
                string[] objIntel = objectValues.Split(';');

                if (objIntel.Length > 1)
                {
                    for (int i = objIntel.Length - 1; i > -1; --i)
                        if (!string.IsNullOrEmpty(objIntel[i].Trim()))
                        {
                            skipObj[objIntel[i]] = null;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Reads all lines of a file located next to the running executable.
        /// </summary>
        /// <param name="fileName">The name of the file to read properties</param>
        /// <returns>lines of the file, or an empty array when the file is missing</returns>
        private static string[] fn_ReadPreservedProps(string fileName)
        {
            // Everything from the last occurrence of Prospector.BypassOutfile in the executable's
            // path is removed and fileName is appended in its place.
            string exeName = Process.GetCurrentProcess()
                .MainModule.FileName;
            exeName = exeName.Remove(exeName.LastIndexOf(Prospector.BypassOutfile));
            exeName += fileName;

            if (!File.Exists(exeName))
                return Array.Empty<string>();

            return File.ReadAllLines(exeName);
        }
        #endregion

        /// <summary>
        /// Returns true at the first omit pattern that object_el matches and records object_el as
        /// an exact name in strongOmitObjects or strongOmitProps by elType; other element types get
        /// only the return value.
        /// </summary>
        public bool OmitElement(string object_el, Hashtable omitObj, OmitedElementType elType)
        {
            bool omited = false;

            foreach (DictionaryEntry entry in omitObj)
            {
                if (AD_Utils.IsInWildcards(object_el, entry.Key.ToString()))
                {
                    if (elType == OmitedElementType.Object)
                        this.strongOmitObjects[object_el] = 1;
                    else if (elType == OmitedElementType.Property)
                        this.strongOmitProps[object_el] = 1;

                    omited = true;
                    break;
                }
            }

            return omited;
        }
        #endregion

        #region Helpers methods

        /// <summary>
        /// Works like MapPropertyName, but values come from parsedProps by exact, case-sensitive
        /// key, and the result is null when any marker is left, so callers get a fully resolved
        /// alias or null. An alias matched without captures is recorded unexpanded in
        /// strongFriendlyProps.
        /// </summary>
        public string ChangeNameToFriendly(string name, Hashtable parsedProps)
        {
            List<string> propertiesIncluded;
            string mappedValue = null;

            foreach (DictionaryEntry htelFr in friendlyProps)
            {
                propertiesIncluded = new List<string>();

                if (!AD_Utils.IsInWildcards2(name, htelFr.Key.ToString(), propertiesIncluded, true))
                    continue;

                mappedValue = htelFr.Value.ToString();
                if (propertiesIncluded.Count == 0)
                    this.strongFriendlyProps[name] = mappedValue;

                int index = 0;
                foreach (string match in propertiesIncluded)
                {
                    mappedValue = mappedValue.Replace(CRVMObject.Void + index.ToString() + CRVMObject.Hold, match);
                    ++index;
                }

                propertiesIncluded = ParsePropertyNames(mappedValue);
                foreach (string iTypedProp in propertiesIncluded)
                {
                    string prop = iTypedProp.Substring(iTypedProp.IndexOf('.') + 1);
                    // Linear scan comparing the key's string form with ordinal ==.
                    foreach (DictionaryEntry entry in parsedProps)
                    {
                        if (prop == entry.Key.ToString())
                        {
                            string propValue = ((CRVMProp)entry.Value).m_value;
                            mappedValue = mappedValue.Replace(CRVMObject.Void + iTypedProp + CRVMObject.Hold, propValue);
                            break;
                        }
                    }
                }

                if (mappedValue.Contains(CRVMObject.Void) || mappedValue.Contains(CRVMObject.Hold))
                    mappedValue = null;

                break;
            }

            return mappedValue;
        }

        /// <summary>
        /// Applies each notation rule to the change details of crvmce. A detail whose
        /// 'type.property' matches the rule's first pattern is rewritten into one combined detail
        /// whose name and values follow the rule's templates, and the details of the rule's listed
        /// properties are folded into it and removed. crvm1 and crvm2 supply values for the names
        /// in the templates.
        /// </summary>
        public void MergeProperties(CRVMObject crvm1,
            CRVMObject crvm2,
            CRVMChangeElem crvmce,
            Hashtable confinfo = null)
        {
            if (this.mergeObejctsWithNotation != null && this.mergeObejctsWithNotation.Count > 0)
            {
                // Details are removed only after all loops because arrDetails is being enumerated;
                // a detail already queued for removal is not used as a base again.
                List<object> toRemove = new List<object>();

                foreach (var keepWith in this.mergeObejctsWithNotation)
                {
                    foreach (CRVMChangeDetails detail in crvmce.arrDetails.OfType<CRVMChangeDetails>())
                    {
                        if (toRemove.Contains(detail))
                            continue;
                        List<string> nonNullMatches = new List<string>();
                        // Details with an empty VMWare name are skipped; a merged detail gets an
                        // empty name below, so it is not merged twice.
                        if (detail.strPropNameVMWare == string.Empty)
                            continue;

                        if (AD_Utils.IsInWildcards2(
                                $"{crvmce.strObjectType}{"."}{detail.strPropNameVMWare}",
                                keepWith.baseObjectType,
                                nonNullMatches,
                                true))
                        {
                            // A name template containing the Registered marker is used as is;
                            // otherwise its index placeholders are filled from the captures and
                            // its marked names from crvm1 and crvm2.
                            string mappedValue = keepWith.firstPropertyValue.Contains(CRVMObject.Registered)
                                ? keepWith.firstPropertyValue
                                : fn_MapValuesInPropName(new[] { crvm1, crvm2 }, fn_MapValues(keepWith.firstPropertyValue, nonNullMatches));

                            // agregation carries the value template, the builders and a cursor
                            // into the template that each append advances.
                            MergedDetails agregation;
                            agregation.mappedPatrtnsTbl = keepWith.secondPropertyValue;
                            agregation.strPropName = new StringBuilder();
                            // Old and new builders exist only where the detail has that value, so
                            // a one-sided change stays one-sided.
                            agregation.strOldVal = detail.strOldVal == null
                                ? null
                                : new StringBuilder();
                            agregation.strNewVal = detail.strNewVal == null
                                ? null
                                : new StringBuilder();
                            agregation.fieldFilled = 0;

                            bool anyPropFound = true;
                            int mappingFilled = 0;

                            // With a second rule element, its capture-filled name is looked up in
                            // crvm1, then crvm2, and that property's name and value start the
                            // combined detail; the rule is not applied when the property is absent
                            // or refused.
                            if (keepWith.replenishedObjectType != null)
                            {

                                string valueToMap = fn_MapValues(keepWith.replenishedObjectType, nonNullMatches);
                                object mappedObj = crvm1 == null
                                    ? null
                                    : crvm1.m_arrProps[valueToMap];
                                if (mappedObj == null)
                                    mappedObj = crvm2 == null
                                        ? null
                                        : crvm2.m_arrProps[valueToMap];

                                if (mappedObj == null
                                    || !fn_AppendPropMap(
                                        mappedValue,
                                        null,
                                        fn_MapValuesInPropName(new[] { crvm1, crvm2 }, (mappedObj as CRVMProp).m_name),
                                        (mappedObj as CRVMProp).Value,
                                        null,
                                        agregation.strPropName,
                                        agregation.strPropName,
                                        ref mappingFilled))
                                    continue;

                                fn_UpdateWithPattern(detail, ref agregation);
                            }
                            else
                            {
                                // Otherwise the detail itself starts the name: if it is accepted
                                // and has both old and new values, the rule stops here for it; if
                                // refused, the name template is appended and the detail is written
                                // through the value template.
                                if (fn_AppendPropMap(
                                        mappedValue,
                                        null,
                                        detail.strPropName,
                                        detail.strOldVal,
                                        detail.strNewVal,
                                        agregation.strPropName,
                                        agregation.strPropName,
                                        ref mappingFilled))
                                {
                                    if (!string.IsNullOrEmpty(detail.strOldVal) && !string.IsNullOrEmpty(detail.strNewVal))
                                        continue;
                                }
                                else
                                {
                                    agregation.strPropName.Append(mappedValue);
                                    fn_UpdateWithPattern(detail, ref agregation);
                                }
                            }

                            List<object> subsetToRemove = new List<object>();
                            // Each listed property, with captures filled in, must match a detail
                            // whose VMWare name equals it ignoring case and that the value
                            // template accepts; a missing one is passed over only when
                            // fn_UpdateWithPattern accepts a null detail, otherwise the rule fails
                            // for this detail.
                            foreach (string propertyName in keepWith.listOfProperties)
                            {
                                string optionalMapTargetProp = fn_MapValues(propertyName, nonNullMatches);
                                bool articleFound = false;
                                foreach (CRVMChangeDetails subsetDetail in crvmce.arrDetails.OfType<CRVMChangeDetails>())
                                {
                                    if (!subsetDetail.strPropNameVMWare.Equals(
                                            optionalMapTargetProp,
                                            StringComparison.OrdinalIgnoreCase) ||
                                        !fn_UpdateWithPattern(subsetDetail, ref agregation))
                                        continue;
                                    articleFound = true;
                                    subsetToRemove.Add(subsetDetail);
                                    break;
                                }

                                if (articleFound || fn_UpdateWithPattern(null, ref agregation))
                                    continue;
                                anyPropFound = false;
                                break;
                            }

                            if (!anyPropFound) continue;
                            // The base detail takes the combined name and values, its VMWare name
                            // is cleared, and the folded details are queued for removal.
                            detail.strPropNameVMWare = string.Empty;
                            detail.strPropName = agregation.strPropName.ToString();
                            detail.strOldVal = agregation.strOldVal?.ToString();
                            detail.strNewVal = agregation.strNewVal?.ToString();

                            toRemove.AddRange(subsetToRemove);
                        }
                    }
                }

                // Removal happens once, after every rule has been applied.
                foreach (object detailTobeRemoved in toRemove.Select(x => x).ToList())
                    crvmce.arrDetails.Remove(detailTobeRemoved);
            }
        }

        /// <summary>
        /// Replaces the Registered marker in pattern with patternToStub, then, when mapping is not
        /// empty, removes each occurrence of mapping and trims leading whitespace.
        /// </summary>
        private string fn_StubWithPattern(string pattern, string patternToStub, string mapping)
        {
            string stubedMapping = pattern.Replace(CRVMObject.Registered, patternToStub);
            if (!string.IsNullOrEmpty(mapping))
                stubedMapping = stubedMapping.Replace(mapping, string.Empty)
                    .TrimStart();
            return stubedMapping;
        }

        /// <summary>
        /// Passed by ref so fieldFilled advances across calls; the builders are references, so
        /// every append lands in the same builders.
        /// </summary>
        private struct MergedDetails
        {
            /// <summary>
            /// Value template the details are written through.
            /// </summary>
            public string mappedPatrtnsTbl;
            public StringBuilder strPropName;
            public StringBuilder strOldVal;
            public StringBuilder strNewVal;
            /// <summary>
            /// Position in the template up to which text has been emitted.
            /// </summary>
            public int fieldFilled;
        }

        /// <summary>
        /// Appends the pattern text from fieldFilled up to the next Void or Registered marker, then
        /// the value, to each builder whose value is given, and moves fieldFilled past that marker.
        /// With fieldFilled 0 and the marker at index 5, five pattern characters and the value are
        /// appended and fieldFilled becomes 5 plus the marker length. Returns false unchanged when
        /// a value has no builder, the other builder already holds text, or no marker is left;
        /// otherwise true unless both values are null and the marker was Registered.
        /// </summary>
        private bool fn_AppendPropMap(string pattern,
            string patternToStub,
            string mapping,
            string oldVal,
            string newVal,
            StringBuilder oldValueBuilder,
            StringBuilder newValueBuilder,
            ref int fieldFilled)
        {
            if (oldVal != null && (oldValueBuilder == null || newValueBuilder?.Length > 0)
                || newVal != null && (newValueBuilder == null || oldValueBuilder?.Length > 0))
                return false;

            int peel = pattern.IndexOf(CRVMObject.Void, fieldFilled);
            int chewed = pattern.IndexOf(CRVMObject.Registered, fieldFilled);
            // stubped is true when the Registered marker comes first; its length, not the Void
            // marker's, is then skipped.
            bool stubped = chewed != -1 && (chewed < peel || peel == -1);
            int stubpingPoint = stubped
                ? chewed
                : peel;
            if (stubpingPoint == -1)
                return false;

            if (oldVal != null)
            {
                oldValueBuilder.Append(fn_StubWithPattern(pattern.Substring(fieldFilled, stubpingPoint - fieldFilled), mapping, patternToStub))
                    .Append(oldVal);
            }
            if (newVal != null)
            {
                newValueBuilder.Append(fn_StubWithPattern(pattern.Substring(fieldFilled, stubpingPoint - fieldFilled), mapping, patternToStub))
                    .Append(newVal);
            }

            fieldFilled = stubpingPoint + (stubped
                ? CRVMObject.Registered.Length
                : CRVMObject.Void.Length);

            return oldVal != null || newVal != null || !stubped;
        }

        #endregion

        #region Fitting metadata

        /// <summary>
        /// Regroups the properties of each object by the rename rules; nothing happens when no
        /// renames were loaded, as in isSit mode.
        /// </summary>
        public void ReArrangeArrayProperties(params CRVMObject[] crvms)
        {
            if (this.renames != null && this.renames.Count > 0)
            {
                foreach (CRVMObject crvm in crvms)
                {
                    fn_RearrangeKeysProps(this.renames, crvm);
                }
            }
        }

        /// <summary>
        /// Undoes ReArrangeArrayProperties by moving nested properties back to the top level; also
        /// does nothing without renames.
        /// </summary>
        public void DeArrangeArrayProperties(params CRVMObject[] crvms)
        {
            if (this.renames != null && this.renames.Count > 0)
            {
                foreach (CRVMObject crvm in crvms)
                {
                    this.fn_DearrangeKeysProps(crvm);
                }
            }
        }

        /// <summary>
        /// Tests 'Type.property' against each rename key as a prefix match; the matched prefix
        /// minus the type is a group key. Properties sharing a group are moved into one nested
        /// Hashtable keyed by their remaining name, stored under 'value&lt;X-V&gt;', where X is
        /// what the key's '&amp;' regex captures and V is the value of the group's property named
        /// by the rename value.
        /// </summary>
        private void fn_RearrangeKeysProps(Dictionary<string, string> renames, CRVMObject target)
        {
            string objectIdentifier = target.m_strObjectType + ".";
            List<string> propsToRemove = new List<string>();
            Dictionary<string, (string matchedKey, Hashtable)> hashTablesToAdd = new Dictionary<string, (string matchedKey, Hashtable)>();
            foreach (DictionaryEntry curPropDic in target.m_arrProps)
            {
                CRVMProp curPropValue = (CRVMProp)curPropDic.Value;
                foreach (KeyValuePair<string, string> rename in renames)
                {
                    if (IsMatch(objectIdentifier + curPropValue.m_name, rename.Key, true, out var objectIdStopIndex, true))
                    {
                        // For type 'VM', key 'VM.disk.?.' and value 'label', 'disk.0.size' stops
                        // matching at index 10, giving group 'disk.0.' and inner key 'size', and
                        // the group table is stored under 'value<-' plus the value of
                        // 'disk.0.label' plus '>'.
                        string keyName = curPropValue.m_name.Substring(0, objectIdStopIndex - objectIdentifier.Length);
                        if (!hashTablesToAdd.TryGetValue(keyName, out var transform))
                        {
                            string mappedComplexName = keyName.TrimEnd('.') + (string.IsNullOrEmpty(rename.Value) ? string.Empty : ".") + rename.Value;
                            // Without '&' in the key the capture is empty.
                            string valueOfObj = Regex.Match(rename.Key, @"&([^&^=^\(^\)^-^\+]*)")
                                .Groups[1].Value;

                            // If the group's named property is missing, this rename is passed over
                            // and the next one is tried, so the property stays at the top level
                            // unless another rename groups it.
                            if (target.m_arrProps[mappedComplexName] == null)
                            {
                                TraceHelper.TraceVerbose($"{"Rename failed: "}{mappedComplexName}{" to "}{keyName}{" nested hashtable not found."}");
                                continue;
                            }
                            string valueOfObjValue = ((CRVMProp)target.m_arrProps[mappedComplexName]).m_value;
                            string mappedValueOfObjValue = $"{"value<"}{valueOfObj}{"-"}{valueOfObjValue}{">"}";
                            hashTablesToAdd.Add(keyName, transform = (mappedValueOfObjValue, new Hashtable()));
                        }

                        string keyForInnerProp = curPropValue.m_name.Substring(objectIdStopIndex - objectIdentifier.Length);
                        curPropValue.bCounted = false;
                        transform.Item2.Add(keyForInnerProp, curPropValue);
                        propsToRemove.Add(curPropValue.m_name);
                        break;
                    }
                }
            }

            // Removals and insertions wait until enumeration of m_arrProps has finished, since a
            // Hashtable cannot be changed while it is enumerated.
            propsToRemove.All(key =>
            {
                target.m_arrProps.Remove(key);
                return true;
            });

            foreach (var hashTableToAdd in hashTablesToAdd)
            {
                // Groups whose computed keys coincide overwrite each other, and the last one
                // stored wins.
                target.m_arrProps[hashTableToAdd.Value.matchedKey] = hashTableToAdd.Value.Item2;
            }
        }

        /// <summary>
        /// Each Hashtable-valued entry is removed and every property inside it is stored again
        /// under its own m_name, which still holds the full dotted name, so a rearranged object
        /// returns to its flat layout.
        /// </summary>
        private void fn_DearrangeKeysProps(CRVMObject target)
        {
            List<(string, Hashtable)> properts = new List<(string, Hashtable)>();

            foreach (DictionaryEntry curPropDic in target.m_arrProps)
            {
                if (!(curPropDic.Value is Hashtable))
                    continue;
                properts.Add(new ValueTuple<string, Hashtable>(curPropDic.Key.ToString(), curPropDic.Value as Hashtable));
            }

            foreach (var prp in properts)
            {
                target.m_arrProps.Remove(prp.Item1);
                foreach (DictionaryEntry hashTable in prp.Item2)
                {
                    target.m_arrProps[((CRVMProp)hashTable.Value).m_name] = hashTable.Value;
                }
            }
        }

        #endregion
        /// <summary>
        /// Names ending in '$' always get a new detail carrying only the old and new values; other
        /// names keep the given detail only when propNamesExceptionList is set and the name is in
        /// KeepProps, ignoring case.
        /// </summary>
        internal void checkDetail2Keep(CRVMChangeElem crvmce,
            CRVMChangeDetails details,
            string propNameVW,
            bool propNamesExceptionList)
        {
            if (propNameVW.EndsWith("$"))
            {
                var custom = new CRVMChangeDetails
                {
                    strOldVal = details.strOldVal,
                    strNewVal = details.strNewVal
                };
                crvmce.PropsTbl[propNameVW] = custom;
            }
            else
            {
                if (propNamesExceptionList && KeepProps.Contains(propNameVW))
                    crvmce.PropsTbl[propNameVW] = details;
            }
        }

        /// <summary>
        /// Writes one detail, or nothing for null, through the aggregation's value template by
        /// passing the name built so far and the detail's name and values to fn_AppendPropMap,
        /// advancing the shared cursor through ref.
        /// </summary>
        private bool fn_UpdateWithPattern(CRVMChangeDetails details, ref MergedDetails agregation) =>
            fn_AppendPropMap(
                agregation.mappedPatrtnsTbl,
                agregation.strPropName.ToString(),
                details?.strPropName,
                details?.strOldVal,
                details?.strNewVal,
                agregation.strOldVal,
                agregation.strNewVal,
                ref agregation.fieldFilled);
    }
}
