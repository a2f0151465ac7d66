/*
 * Looks up three non-public instance fields of the zlib Inflater type by name, once, in the static
 * constructor, so they can be accessed through reflection.
 */
using System;
using System.Reflection;
using Ellavan.Common.Compression.Zlib.Deflate;
using Ellavan.Common.Compression.Zlib.Streams;

namespace FSCRLib.EventAnalysis.Streams
{
    /// <summary>
    /// Helper to access internal fields of zlib.net library.
    /// </summary>
    class DictHelper
    {
        private static FieldInfo inflaterDataField;
        private static FieldInfo zInfractoryStreamField;
        private static FieldInfo inflaterDictField;

        static DictHelper()
        {
            BindingFlags accessFlags = BindingFlags.Instance | BindingFlags.NonPublic;
            Type infaterType = typeof (Inflater);
            // GetField returns null when no field has that name, so each cached field may be null.
            inflaterDataField = infaterType.GetField("_data", accessFlags);
            zInfractoryStreamField = infaterType.GetField("z", accessFlags);
            inflaterDictField = infaterType.GetField("setDictionary", accessFlags);
        }
    }
}
