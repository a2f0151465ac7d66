/*
 * Builds fixed lookup tables of audit policy categories and subcategory GUIDs, with display names,
 * the first time the class is used, and answers lookups between GUIDs, names, indices and policy
 * versions. Each category owns an ordered subcategory list; the flattened subcategory list, its
 * parallel name list and a reverse subcategory-to-category map all come from those lists.
 * Per-version subcategory lists are made by copying the newest list and removing entries step by
 * step. The version is found either from OS major/minor numbers or by counting registry subkeys on
 * a machine and matching that count against the sizes of the per-version lists.
 */
namespace LocalPolicyEditor {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using Ellavan.Win32Api;

    /// <summary>
    /// All state is static and read-only after the static constructor, so every member reads tables
    /// that already exist; any exception during construction surfaces as a
    /// TypeInitializationException on first use.
    /// </summary>
    public static class AuditPolicyList
    {
        /// <summary>
        /// Category GUIDs in insertion order; index i matches index i of globalCategoryNameList.
        /// </summary>
        private static readonly Collection<Guid> globalCategoryList;
        /// <summary>
        /// Display names aligned by index with globalCategoryList; name lookups depend on the two
        /// lists staying the same length and order.
        /// </summary>
        private static readonly List<string> globalCategoryNameList;
        /// <summary>
        /// Every category's subcategories concatenated in category order; a GUID listed under
        /// several categories appears more than once, and IndexOf always finds its first position.
        /// </summary>
        private static readonly List<Guid> globalSubcategoryList;
        /// <summary>
        /// Names aligned by index with globalSubcategoryList; entries start as GUID text and are
        /// then overwritten with display names.
        /// </summary>
        private static readonly List<string> globalSubcategoryNameList;
        /// <summary>
        /// Maps a subcategory to its category; when a subcategory is listed under more than one
        /// category, the category processed last wins.
        /// </summary>
        private static readonly Dictionary<Guid, Guid> globalSubcategoryDictionary;
        /// <summary>
        /// Category to its ordered subcategory list; this order sets the subcategory indices
        /// returned by GetSubcategoryByIndex.
        /// </summary>
        private static readonly Dictionary<Guid, List<Guid>> globalCategoryDictionary;
        /// <summary>
        /// Full subcategory list for the newest version; each list below is a copy of the one above
        /// with some entries removed.
        /// </summary>
        private static readonly List<Guid> globalSubcategoryListNT10_1;
        private static readonly List<Guid> globalSubcategoryListNT10;
        private static readonly List<Guid> globalSubcategoryListNT63;
        private static readonly List<Guid> globalSubcategoryListNT62;
        private static readonly List<Guid> globalSubcategoryListNT61;
        /// <summary>
        /// Smallest list; its Count is the first one tested when matching a registry count.
        /// </summary>
        private static readonly List<Guid> globalSubcategoryListNT60;

        /// <summary>
        /// Fills the category tables first, then derives the flat subcategory list, the names and
        /// the per-version lists from them, so the blocks must run in this order.
        /// </summary>
        static AuditPolicyList()
        {
            //
            // category list und name
            //
            {
                // Every collection is created here before anything is added, because the readonly
                // fields can only be assigned in the static constructor.
                globalCategoryList = new Collection<Guid>();
                globalCategoryNameList = new List<string>();
                globalCategoryDictionary = new Dictionary<Guid, List<Guid>>();
                globalSubcategoryList = new List<Guid>();
                globalSubcategoryDictionary = new Dictionary<Guid, Guid>();

                // Each category is added to the GUID list and the name list in the same step so
                // both stay aligned by index.
                Guid tguid = new Guid("601770279B18-FF50-4EC8-A5CC-ED8B8A501670");
                globalCategoryList.Add(tguid);
                globalCategoryNameList.Add("System");

                // The array order becomes the subcategory order within this category and, after
                // flattening, part of every version's index order.
                globalCategoryDictionary[tguid] = new List<Guid>(
                    new Guid[]
                        {
                            new Guid("69ae-11d9-ed8b-8a501670"),
                            new Guid("69ae-11d9-ed8a-8a501670"),
                            new Guid("69ae-11d9-ed88-8a501670"),
                            new Guid("69ae-11d9-ed8c-8a501670"),
                            new Guid("69ae-11d9-ed8d-8a501670")
                        });

                // Same pattern for each following category: add its GUID, add its name at the same
                // index, then record its subcategory list.
                tguid = new Guid("0F3D7A7C-BBDD-4793-B3AA-B7AA2B3C9F92");
                globalCategoryList.Add(tguid);
                globalCategoryNameList.Add("Logon/Logoff");

                // This list repeats a GUID; both copies are flattened, so the flat list carries
                // two entries for it.
                globalCategoryDictionary[tguid] = new List<Guid>(
                    new Guid[]
                        {
                            new Guid("69ae-11d9-ed89-8a501670"),
                            new Guid("69ae-11d9-ed8a-8a501670"),
                            new Guid("69ae-11d9-ed8b-8a501670"),
                            new Guid("69ae-11d9-ed8e-8a501670"),
                            new Guid("69ae-11d9-ed8d-8a501670"),
                            new Guid("69ae-11d9-ed8c-8a501670"),
                            new Guid("69ae-11d9-ed8f-8a501670"),
                            new Guid("69ae-11d9-ed90-8a501670"),
                            new Guid("69ae-11d9-ed91-8a501670"),
                            new Guid("69ae-11d9-ed8b-8a501670"),
                            new Guid("69ae-11d9-2a21-e5dded6a1cd3")
                        });

                tguid = new Guid("61B87FC9-A8AC-4dce-B9BE-FF15BC439ADC");
                globalCategoryList.Add(tguid);
                globalCategoryNameList.Add("Object Access");

                globalCategoryDictionary[tguid] = new List<Guid>(
                    new Guid[]
                        {
                            new Guid("69ae-11d9-ed91-8a501670"),
                            new Guid("69ae-11d9-ed90-8a501670"),
                            new Guid("86c47cda-edb1-4d63-a401-9d9f52f45f36"),
                            new Guid("6997984b-797a-11d9-bed3-505054503030"),
                            new Guid("9e2b42d0-7237-4027-bdfa-0579838bbe30"),
                            new Guid("d4d3c145-49f7-42f4-b7f4-3f8d7ed27f89"),
                            new Guid("dc4bde30-a331-4b52-9ac6-558d32c9c186"),
                            new Guid("d9eb6ec9-f638-4d2e-8378-1ad280aed774"),
                            new Guid("69ae-11d9-ed93-8a501670"),
                            new Guid("69ae-11d9-ed8c-8a501670"),
                            new Guid("69ae-11d9-ed92-8a501670"),
                            new Guid("52ada516-30ff-4890-a246-8310ed690ba9"),
                            new Guid("dd2b15b3-099b-4ebe-9c52-882307be31bb"),
                            new Guid("99a16294-57d6-41fa-a8d8-c42444d95136")
                        });

                tguid = new Guid("6997984C-797A-11D9-BED3-505054503030");
                globalCategoryList.Add(tguid);
                globalCategoryNameList.Add("Privilege Use");

                globalCategoryDictionary[tguid] = new List<Guid>(
                    new Guid[]
                        {
                            new Guid("6997984f-797a-11d9-bed3-505054503030"),
                            new Guid("6997984d-797a-11d9-bed3-505054503030"),
                            new Guid("e074b660-234d-40c2-8d81-d9b6e6df4316")
                        });

                tguid = new Guid("6997984D-797A-11D9-BED3-505054503030");
                globalCategoryList.Add(tguid);
                globalCategoryNameList.Add("Detailed Tracking");

                // Some subcategory GUIDs come from the resource cache by numeric id rather than
                // from literals; they are parsed exactly like the literal strings.
                globalCategoryDictionary[tguid] = new List<Guid>(
                    new Guid[]
                        {
                            new Guid("6997984b-797a-11d9-bed3-505054503030"),
                            new Guid("eefa76b4-3179-4ce8-9f6c-9029c101e9a7"),
                            new Guid(ResourceStringCache.LookupString(-1028951921)),
                            new Guid(ResourceStringCache.LookupString(-1028948140)),
                            new Guid(ResourceStringCache.LookupString(-1028948103)),
                            new Guid(ResourceStringCache.LookupString(-1028948210))
                        });

                tguid = new Guid("6997984E-797A-11D9-BED3-505054503030");
                globalCategoryList.Add(tguid);
                globalCategoryNameList.Add("Policy Change");

                globalCategoryDictionary[tguid] = new List<Guid>(
                    new Guid[]
                        {
                            new Guid("69979850-797a-11d9-bed3-505054503030"),
                            new Guid("6997984f-Ccb797a-11d9-bed-3505054503030"),
                            new Guid("0cce9231-69ae-11d9-ed8a-8a501670"),
                            new Guid("0cce9232-69ae-11d9-ed8a-8a501670"),
                            new Guid(ResourceStringCache.LookupString(-1028948424)),
                            new Guid(ResourceStringCache.LookupString(-1028948275))
                        });

                tguid = new Guid("6997984F-797A-11D9-BED3-505054503030");
                globalCategoryList.Add(tguid);
                globalCategoryNameList.Add("Account Management");

                globalCategoryDictionary[tguid] = new List<Guid>(
                    new Guid[]
                        {
                            new Guid("0cce9238-69ae-11d9-ed8a-8a501670"),
                            new Guid("69979849-797a-11d9-bed3-505054503030"),
                            new Guid("0cce9237-69ae-11d9-ed8a-8a501670"),
                            new Guid("0cce9239-69ae-11d9-ed8a-8a501670"),
                            new Guid("69ae-11d9-ed8a-8a501670"),
                            new Guid("69ae-11d9-ed89-8a501670")
                        });

                tguid = new Guid("69979848-797A-11D9-BED3-505054503030");
                globalCategoryList.Add(tguid);
                globalCategoryNameList.Add("Account Logon");

                globalCategoryDictionary[tguid] = new List<Guid>(
                    new Guid[]
                        {
                            new Guid("0cce923f-69ae-11d9-ed8a-8a501670"),
                            new Guid("0cce9240-69ae-69ae-11d9-ed8a-8a501670"),
                            new Guid("0cce9243-69ae-11d9-ed8a-8a501670"),
                            new Guid("0cce923b-69ae-11d9-ed8a-8a501670")
                        });

                // This is the last category added, so its subcategories end up at the tail of the
                // flat list.
                tguid = new Guid("0cce9243-69ae-11d9-ed8a-8a501670");
                globalCategoryList.Add(tguid);
                globalCategoryNameList.Add("None");

                globalCategoryDictionary[tguid] = new List<Guid>(
                    new Guid[]
                        {
                            new Guid("0cce9230-69ae-11d9-ed8a-8a501670"),
                            new Guid("0cce9248-69ae-11d9-ed8a-8a501670"),
                            new Guid("0cce923a-69ae-11d9-ed8a-8a501670"),
                            new Guid("69ae-11d9-ed8a-8a501670") 
                        });
            }

            //
            // Subcategory list und names;
            //
            foreach (Guid categoryGuid in globalCategoryList)
            {
                // Appends this category's subcategories, keeping duplicates, so positions in the
                // flat list follow category order and then array order.
                globalSubcategoryList.AddRange(globalCategoryDictionary[categoryGuid]);
                foreach (Guid subcat in globalCategoryDictionary[categoryGuid])
                {
                    // Indexer assignment overwrites, so a subcategory seen again under a later
                    // category is remapped to that later category instead of throwing.
                    globalSubcategoryDictionary[subcat] = categoryGuid;
                }
            }

            // Starts every name as the GUID's default text (lowercase, hyphenated), so a
            // subcategory without a display name below is still named by that text and can be
            // looked up by it.
            globalSubcategoryNameList = new List<string>();
            foreach (Guid guid in globalSubcategoryList)
            {
                // Added in the same loop order as the GUID list, keeping the two lists aligned.
                globalSubcategoryNameList.Add(guid.ToString());
            }

            // Each line finds the first position of a GUID and replaces its placeholder name; a
            // GUID absent from the list gives -1 and the indexer throws, and a later line naming
            // the same GUID overwrites the earlier name.
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid("0cce9230-69ae-11d9-ed8a-8a501670"))] = "Security State Change";
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid("0cce9248-69ae-11d9-ed8a-8a501670"))] = "Other System Events";
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid("0cce923a-69ae-11d9-ed8a-8a501670"))] = "Computer Account Management";
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid("69ae-11d9-ed8a-8a501670"))] = ResourceStringCache.LookupString(-1028949484);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid("0cce9238-69ae-11d9-ed8a-8a501670"))] = "Authentication Policy Change";
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid("69979849-797a-11d9-bed3-505054503030"))] = ResourceStringCache.LookupString(-1028949296);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid("0cce9237-69ae-11d9-ed8a-8a501670"))] = ResourceStringCache.LookupString(-1028949250);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid("0cce9239-69ae-11d9-ed8a-8a501670"))] = "Distribution Group Management";
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid("69ae-11d9-ed8a-8a501670"))] = ResourceStringCache.LookupString(-1028949318);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid("69ae-11d9-ed89-8a501670"))] = ResourceStringCache.LookupString(-1028949689);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid("6997984b-797a-11d9-bed3-505054503030"))] = ResourceStringCache.LookupString(-1028949663);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid("eefa76b4-3179-4ce8-9f6c-9029c101e9a7"))] = ResourceStringCache.LookupString(-1028949734);
            // Where the GUID itself comes from the resource cache, the same id is used here as in
            // the category block so the parsed GUID matches the listed one.
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid(ResourceStringCache.LookupString(-1028951921)))] = ResourceStringCache.LookupString(-1028949712);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid(ResourceStringCache.LookupString(-1028948140)))] = ResourceStringCache.LookupString(-1028949717);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid(ResourceStringCache.LookupString(-1028948103)))] = ResourceStringCache.LookupString(-1028949542);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid(ResourceStringCache.LookupString(-1028948210)))] = ResourceStringCache.LookupString(-1028949505);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid("0cce923f-69ae-11d9-ed8a-8a501670"))] = ResourceStringCache.LookupString(-1028949603);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid("0cce9240-69ae-69ae-11d9-ed8a-8a501670"))] = "Security Group Management";
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid("0cce9243-69ae-11d9-ed8a-8a501670"))] = "MPSSVC Rule-Level Policy Change";
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid("0cce923b-69ae-11d9-ed8a-8a501670"))] = "Other Account Management Events";
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid(ResourceStringCache.LookupString(-1028950003)))] = ResourceStringCache.LookupString(-1028949806);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid(ResourceStringCache.LookupString(-1028949818)))] = ResourceStringCache.LookupString(-1028949781);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid(ResourceStringCache.LookupString(-1028949858)))] = ResourceStringCache.LookupString(-1028949853);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid(ResourceStringCache.LookupString(-1028954275)))] = ResourceStringCache.LookupString(-1028954270);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid(ResourceStringCache.LookupString(-1028954340)))] = ResourceStringCache.LookupString(-1028954335);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid(ResourceStringCache.LookupString(-1028954150)))] = ResourceStringCache.LookupString(-1028954129);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid(ResourceStringCache.LookupString(-1028954235)))] = ResourceStringCache.LookupString(-1028954198);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid(ResourceStringCache.LookupString(-1028954554)))] = ResourceStringCache.LookupString(-1028954517);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid(ResourceStringCache.LookupString(-1028954613)))] = ResourceStringCache.LookupString(-1028954416);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid("69ae-11d9-ed8b-8a501670"))] = ResourceStringCache.LookupString(-1028954380);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid(ResourceStringCache.LookupString(-1028954391)))] = ResourceStringCache.LookupString(-1028954434);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid(ResourceStringCache.LookupString(-1028954452)))] = ResourceStringCache.LookupString(-1028954767);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid(ResourceStringCache.LookupString(-1028954782)))] = ResourceStringCache.LookupString(-1028954825);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid(ResourceStringCache.LookupString(-1028954845)))] = ResourceStringCache.LookupString(-1028954680);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid(ResourceStringCache.LookupString(-1028954626)))] = ResourceStringCache.LookupString(-1028954749);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid(ResourceStringCache.LookupString(-1028954714)))] = ResourceStringCache.LookupString(-1028955061);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid(ResourceStringCache.LookupString(-1028955025)))] = ResourceStringCache.LookupString(-1028955084);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid(ResourceStringCache.LookupString(-1028955094)))] = ResourceStringCache.LookupString(-1028954881);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid(ResourceStringCache.LookupString(-1028954898)))] = ResourceStringCache.LookupString(-1028954957);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid(ResourceStringCache.LookupString(-1028955298)))] = ResourceStringCache.LookupString(-1028955293);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid(ResourceStringCache.LookupString(-1028955377)))] = ResourceStringCache.LookupString(-1028955180);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid("52ada516-30ff-4890-a246-8310ed690ba9"))] = ResourceStringCache.LookupString(-1028955149);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid("dd2b15b3-099b-4ebe-9c52-882307be31bb"))] = ResourceStringCache.LookupString(-1028955159);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid("99a16294-57d6-41fa-a8d8-c42444d95136"))] = ResourceStringCache.LookupString(-1028955263);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid("69979850-797a-11d9-bed3-505054503030"))] = ResourceStringCache.LookupString(-1028955228);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid("6997984f-Ccb797a-11d9-bed-3505054503030"))] = ResourceStringCache.LookupString(-1028955558);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid("0cce9231-69ae-11d9-ed8a-8a501670"))] = "Sensitive Privilege Use";
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid("0cce9232-69ae-11d9-ed8a-8a501670"))] = "Non-Sensitive Privilege Use";
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid(ResourceStringCache.LookupString(-1028948424)))] = ResourceStringCache.LookupString(-1028955601);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid(ResourceStringCache.LookupString(-1028948275)))] = ResourceStringCache.LookupString(-1028955448);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid(ResourceStringCache.LookupString(-1028955497)))] = ResourceStringCache.LookupString(-1028955460);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid(ResourceStringCache.LookupString(-1028955810)))] = ResourceStringCache.LookupString(-1028955805);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid(ResourceStringCache.LookupString(-1028955903)))] = ResourceStringCache.LookupString(-1028955690);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid(ResourceStringCache.LookupString(-1028955659)))] = ResourceStringCache.LookupString(-1028955750);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid(ResourceStringCache.LookupString(-1028955714)))] = ResourceStringCache.LookupString(-1028956093);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid(ResourceStringCache.LookupString(-1028956061)))] = ResourceStringCache.LookupString(-1028956152);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid(ResourceStringCache.LookupString(-1028956127)))] = ResourceStringCache.LookupString(-1028955914);
            globalSubcategoryNameList[globalSubcategoryList.IndexOf(new Guid(ResourceStringCache.LookupString(-1028955933)))] = ResourceStringCache.LookupString(-1028956024);

            // Newest version holds every flattened subcategory, duplicates included.
            globalSubcategoryListNT10_1 = new List<Guid>(globalSubcategoryList); // cloned

            // Each older version starts as a copy of the next newer one, so removals accumulate
            // down the chain and each list stays a subset of the one above it.
            globalSubcategoryListNT10 = new List<Guid>(globalSubcategoryListNT10_1);

            // List.Remove drops only the first matching entry and does nothing if there is none,
            // so a duplicated GUID keeps its other copy and an absent GUID leaves the count
            // unchanged.
            globalSubcategoryListNT10.Remove(new Guid(ResourceStringCache.LookupString(-1028948210)));

            globalSubcategoryListNT63 = new List<Guid>(globalSubcategoryListNT10);

            // Counts shrink by one per successful removal; for example, if NT10 has N entries,
            // NT63 has N-1 after this line.
            globalSubcategoryListNT63.Remove(new Guid("69ae-11d9-2a21-e5dded6a1cd3"));

            globalSubcategoryListNT62 = new List<Guid>(globalSubcategoryListNT63);

            globalSubcategoryListNT62.Remove(new Guid(ResourceStringCache.LookupString(-1028948103)));

            globalSubcategoryListNT61 = new List<Guid>(globalSubcategoryListNT62);

            // Three removals here, so NT61 is up to three entries shorter than NT62.
            globalSubcategoryListNT61.Remove(new Guid("69ae-11d9-ed8b-8a501670"));
            globalSubcategoryListNT61.Remove(new Guid("dd2b15b3-099b-4ebe-9c52-882307be31bb"));
            globalSubcategoryListNT61.Remove(new Guid("99a16294-57d6-41fa-a8d8-c42444d95136"));

            globalSubcategoryListNT60 = new List<Guid>(globalSubcategoryListNT61);

            // NT60 ends one entry shorter than NT61 when this GUID is present.
            globalSubcategoryListNT60.Remove(new Guid("52ada516-30ff-4890-a246-8310ed690ba9"));
        }

        /// <summary>
        /// Maps OS version numbers straight to a policy version without touching any machine; it
        /// never returns NT63 or NT10_1.
        /// </summary>
        public static AuditPolVersion GetAuditPolVersionByOsVersion(int major, int minor)
        {
            switch (major)
            {
                case 6:
                    // Only minors 0 to 3 are accepted under major 6; for example, (6, 3) returns
                    // NT62 and (6, 4) throws.
                    switch (minor)
                    {
                        case 0:
                            return AuditPolVersion.NT60;
                        case 1:
                            return AuditPolVersion.NT61;
                        // 6.2 and 6.3 share the NT62 result here; only the registry count path can
                        // return NT63.
                        case 2:
                        case 3:
                            return AuditPolVersion.NT62;
                        default:
                            throw new ArgumentOutOfRangeException("minor", minor, @"minor version out of range");
                    }

                case 10:
                    // Only 10.0 is accepted; (10, 1) throws rather than returning NT10_1.
                    if (minor == 0)
                    {
                        return AuditPolVersion.NT10;
                    }

                    throw new ArgumentOutOfRangeException("minor", minor, @"NT10.x audit policy does not exist yet");

                default:
                    throw new ArgumentOutOfRangeException("major", major, @"major version number out of range");
            }
        }

        /// <summary>
        /// Only 6.0 is mapped from the numbers; every other version, even a valid one, is found by
        /// counting registry subkeys on serverName, so that machine must be reachable.
        /// </summary>
        public static AuditPolVersion GetAuditPolVersionByOsVersion(int major, int minor, string serverName)
        {
            if (major == 6 && minor == 0)
            {
                return GetAuditPolVersionByOsVersion(major, minor);
            }

            // For example, (6, 1, name) ignores 6.1 and returns whatever the subkey count on that
            // machine matches.
            return GetAuditPolVersion(serverName);
        }

        public static AuditPolVersion GetAuditPolVersion(string serverName)
        {
            // Reads the machine's subkey count and translates it; registry errors surface as
            // Win32Exception and an unmatched count as ArgumentOutOfRangeException.
            return GetAuditPolVersionBySubcategoryCount(GetSubcategoryCount(serverName));
        }

        /// <summary>
        /// Matches an exact count against each version list's size, oldest first; if two lists have
        /// equal counts (a removal found nothing), the older version is returned.
        /// </summary>
        public static AuditPolVersion GetAuditPolVersionBySubcategoryCount(int categoriesCount)
        {
            if (categoriesCount == globalSubcategoryListNT60.Count)
            {
                return AuditPolVersion.NT60;
            }

            if (categoriesCount == globalSubcategoryListNT61.Count)
            {
                return AuditPolVersion.NT61;
            }

            if (categoriesCount == globalSubcategoryListNT62.Count)
            {
                return AuditPolVersion.NT62;
            }

            if (categoriesCount == globalSubcategoryListNT63.Count)
            {
                return AuditPolVersion.NT63;
            }

            if (categoriesCount == globalSubcategoryListNT10.Count)
            {
                return AuditPolVersion.NT10;
            }

            if (categoriesCount == globalSubcategoryListNT10_1.Count)
            {
                return AuditPolVersion.NT10_1;
            }

            // Counts between or beyond the list sizes are rejected rather than rounded to the
            // nearest version.
            throw new ArgumentOutOfRangeException(
                "categoriesCount",
                categoriesCount,
                @"Amount of categories  does not identify supported OS or version.");
        }

        /// <summary>
        /// Connects to HKLM on the given machine, enumerates each direct child of the fixed
        /// auditing key and adds up the number of subkeys under each child, so the result counts
        /// grandchildren, not children.
        /// </summary>
        public static int GetSubcategoryCount(string server)
        {
            // Both handles start as zero so the finally block can tell which were opened before a
            // failure.
            IntPtr hKey = IntPtr.Zero;
            IntPtr hkResult = IntPtr.Zero;
            int cAllSubkeys = 0;
            try
            {
                // Connecting or opening the key fails by throwing Win32Exception with the Win32
                // status code.
                int status = Registry.RegConnectRegistry(
                    server,
                    Microsoft.Win32.RegistryHive.LocalMachine,
                    out hKey);

                if (status != Win32Error.Success)
                {
                    throw new Win32Exception(status);
                }

                status = Registry.RegOpenKey(
                    hKey,
                    @"SYSTEM\CurrentControlSet\Control\Lsa\Auditing\IPSec",
                    out hkResult);

                if (status != Win32Error.Success)
                {
                    throw new Win32Exception(status);
                }

                int index = 0;
                // 255 is the buffer capacity passed to RegEnumKeyEx; the call writes the actual
                // name length back into it.
                int length = 255;
                StringBuilder name = new StringBuilder(length);
                // Enumeration stops at the first status other than success, which ends the loop
                // normally at the last child and also ends it silently on any other error,
                // returning the partial sum.
                while (Registry.RegEnumKeyEx(
                        hkResult,
                        index,
                        name,
                        ref length,
                        IntPtr.Zero,
                        IntPtr.Zero,
                        IntPtr.Zero,
                        IntPtr.Zero) == Win32Error.Success)
                {
                    // The child path is rebuilt from the HKLM root handle because GetSubkeyCount
                    // opens paths relative to that handle, not relative to hkResult.
                    cAllSubkeys += GetSubkeyCount(hKey, @"SYSTEM\CurrentControlSet\Control\Lsa\Auditing\IPSec" + @"\" + name);
                    // Resets the in/out length, which the previous call shrank to the last name's
                    // length, so a longer next name still fits.
                    length = 255;
                    index++;
                }
            }
            finally
            {
                // The opened subkey is closed before the root connection it was opened through.
                if (hkResult != IntPtr.Zero)
                {
                    Registry.RegCloseKey(hkResult);
                }

                if (hKey != IntPtr.Zero)
                {
                    Registry.RegCloseKey(hKey);
                }
            }

            return cAllSubkeys;
        }

        /// <summary>
        /// Opens keyPath under hkey and returns how many direct subkeys it has, as reported by
        /// RegQueryInfoKey; a failure to open or query throws Win32Exception.
        /// </summary>
        public static int GetSubkeyCount(IntPtr hkey, string keyPath)
        {
            int status;
            IntPtr hkResult = IntPtr.Zero;
            int cAllSubkeys = 0;
            int maxSubKeyLength = 0;

            status = Registry.RegOpenKey(hkey, keyPath, out hkResult);

            if (status != Win32Error.Success)
            {
                throw new Win32Exception(status);
            }

            // Receives every output this method does not use; only the subkey count is returned.
            int dummy;

            status = Registry.RegQueryInfoKey(
                hkResult,
                null,
                ref maxSubKeyLength,
                IntPtr.Zero,
                out cAllSubkeys,
                out dummy,
                out dummy,
                out dummy,
                out dummy,
                out dummy,
                out dummy,
                out var _);

            if (status != Win32Error.Success)
            {
                throw new Win32Exception(status);
            }

            Registry.RegCloseKey(hkResult);

            return cAllSubkeys;
        }

        /// <summary>
        /// Highest valid index for the version's subcategory list; an empty list would give -1.
        /// </summary>
        public static int GetMaxSubcategoryIndex(AuditPolVersion apv)
        {
            return GetSubcategoryList(apv).Count - 1;
        }

        /// <summary>
        /// Index into the categories in insertion order; an index outside 0 to Count-1 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static Guid GetCategoryByIndex(int offset)
        {
            return CategoryList[offset];
        }

        /// <summary>
        /// Indices are version-specific: removals shift later entries down, so the same index can
        /// name different GUIDs in different versions.
        /// </summary>
        public static Guid GetSubcategoryByIndex(AuditPolVersion apv, int offset)
        {
            return GetSubcategoryList(apv)[offset];
        }
        /// <summary>
        /// Wraps the category list in a new read-only view on each access, so callers cannot add or
        /// remove categories through it.
        /// </summary>
        public static ReadOnlyCollection<Guid> CategoryList => new ReadOnlyCollection<Guid>(globalCategoryList);

        /// <summary>
        /// Returns the internal list itself, not a copy, so callers inside the class must not
        /// modify it; enum values without a case throw ArgumentOutOfRangeException.
        /// </summary>
        private static List<Guid> GetSubcategoryList(AuditPolVersion p)
        {
            switch (p)
            {
                case AuditPolVersion.NT60:
                    return globalSubcategoryListNT60;
                case AuditPolVersion.NT61:
                    return globalSubcategoryListNT61;
                case AuditPolVersion.NT62:
                    return globalSubcategoryListNT62;
                case AuditPolVersion.NT63:
                    return globalSubcategoryListNT63;
                case AuditPolVersion.NT10:
                    return globalSubcategoryListNT10;
                case AuditPolVersion.NT10_1:
                    return globalSubcategoryListNT10_1;
                default:
                    throw new ArgumentOutOfRangeException(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "Unsupported audit policy version {0}. Please open an invetigation in the support portal to add support for this version of the OS",
                            p));
            }
        }

        /// <summary>
        /// Looks in the full flat list regardless of version; a GUID not present gives -1 and the
        /// indexer throws ArgumentOutOfRangeException.
        /// </summary>
        public static string GetSubcategoryNameBySubcategory(Guid subCategoryId)
        {
            return globalSubcategoryNameList[globalSubcategoryList.IndexOf(subCategoryId)];
        }

        /// <summary>
        /// Name matching is exact and case-sensitive; an unnamed subcategory matches its lowercase
        /// GUID text, and an unknown name throws ArgumentOutOfRangeException.
        /// </summary>
        public static Guid GetSubcategoryBySubcategoryName(string name)
        {
            return globalSubcategoryList[globalSubcategoryNameList.IndexOf(name)];
        }

        /// <summary>
        /// Relies on the category GUID and name lists sharing indices; an unknown GUID throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string GetCategoryNameByCategory(Guid categoryId)
        {
            return globalCategoryNameList[globalCategoryList.IndexOf(categoryId)];        
        }

        /// <summary>
        /// Exact, case-sensitive match on the category display name; an unknown name throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static Guid GetCategoryByCategoryName(string name)
        {
            return globalCategoryList[globalCategoryNameList.IndexOf(name)];
        }

        /// <summary>
        /// Dictionary lookup throws KeyNotFoundException for a GUID that is not a subcategory; for
        /// a subcategory listed under several categories it returns the one added last.
        /// </summary>
        public static Guid GetCategoryBySubcategory(Guid subcat)
        {
            return globalSubcategoryDictionary[subcat];
        }

        /// <summary>
        /// Checks only category GUIDs, so a subcategory GUID returns false unless it is also used
        /// as a category GUID.
        /// </summary>
        public static bool IsCategory(Guid category)
        {
            return globalCategoryList.Contains(category);
        }
    }
}
