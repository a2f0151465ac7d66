/*
 * Loads and saves server session files through ConfigHelper, passing it a provider that maps each
 * known session root type to an XmlSerializer. The static constructor builds three serializers,
 * for current (Version2), Version1 and Version0 roots, and stores them in one shared dictionary
 * keyed by root type. LoadFromFile returns a Version2 session. LoadFromFileAndUpdate also writes
 * the file back when ConfigHelper reports it was updated on load. SaveToFile writes with version
 * number 2.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using FSCRLib.ConfigVersion;
using FSCRLib.ServerSessions.Version0;
using Version2 = FSCRLib.ServerSessions.Version2;

namespace FSCRLib.ServerSessions
{
    public static class ServerSessionLoader
    {

        /// <summary>
        /// This runs once before first use. The provider only reads Serializers when it is called,
        /// so creating it before the dictionary is filled works.
        /// </summary>
        static ServerSessionLoader()
        {
            SerializerProvider = new DefaultProvider();
            Serializers = new Dictionary<Type, XmlSerializer>();

            mCurrentType = typeof(Version2.ServerSession);
            // The extra types let XmlSerializer read and write derived error, node and share
            // classes that sit in members declared as their base types.
            XmlSerializer currentSerializer = new XmlSerializer(mCurrentType, new Type[]
                {
                typeof(AuditError),
                typeof(ReportError),
                typeof(DatabaseError),
                typeof(ServerAnalysis.BaseNode),
                typeof(ServerAnalysis.ShareNode),
                typeof(ServerAnalysis.ClusterNode),
                typeof(ShareAnalysis.ShareData),
                typeof(ShareAnalysis.ShareInfo),
                typeof(ShareAnalysis.ShareLink)
                });
            Serializers[mCurrentType] = currentSerializer;

            Type version1Type = typeof(Version1.ServerSession);
            XmlSerializer version1Serializer = new XmlSerializer(version1Type, new Type[]
                {
                typeof(AuditError),
                typeof(ReportError),
                typeof(DatabaseError),
                typeof(Version1.ServerAnalysis.BaseNode),
                typeof(Version1.ServerAnalysis.ShareNode),
                typeof(Version1.ServerAnalysis.ClusterNode),
                typeof(Version1.ShareAnalysis.ShareData),
                typeof(Version1.ShareAnalysis.ShareInfo),
                typeof(Version1.ShareAnalysis.ShareLink),
                });
            Serializers[version1Type] = version1Serializer;

            Type serializerType_v0 = typeof(Version0.ServerSession);
            // The Version0 root still uses the Version1 share-analysis types; only its node types
            // come from Version0.
            XmlSerializer serializer_v0 = new XmlSerializer(serializerType_v0, new[]
                {
                typeof(AuditError),
                typeof(ReportError),
                typeof(DatabaseError),
                typeof(Version0.ServerAnalysis.Node),
                typeof(Version0.ServerAnalysis.ClusterNode),
                typeof(Version1.ShareAnalysis.ShareData),
                typeof(Version1.ShareAnalysis.ShareInfo),
                typeof(Version1.ShareAnalysis.ShareLink),
                });
            Serializers[serializerType_v0] = serializer_v0;
        }

        /// <summary>
        /// This is the key of the current serializer in Serializers, read by CurrentSerializer.
        /// </summary>
        private static Type mCurrentType;

        private static Dictionary<Type, XmlSerializer> Serializers;
        private static DefaultProvider SerializerProvider;

        public static Version2.ServerSession LoadFromFile(string path)
        {
            return ConfigHelper.LoadFromFile<Version2.ServerSession>(
                path,
                SerializerProvider
                );
        }

        public static Version2.ServerSession LoadFromFileAndUpdate(string path)
        {
            bool isUpdated;
            Version2.ServerSession ss = ConfigHelper.LoadFromFile<Version2.ServerSession>(
                path,
                out isUpdated,
                SerializerProvider
                );
            // A file is rewritten only when it was converted on load and produced a non-null
            // session. The rewrite is in the Version2 format that SaveToFile writes.
            if (isUpdated && ss != null)
            {
                SaveToFile(ss, path);
            }
            return ss;
        }

        public static void SaveToFile(Version2.ServerSession ss, string path)
        {
            // The literal 2 is passed as the version written with the file, matching the Version2
            // root type being saved.
            ConfigHelper.SaveToFile(
                ss,
                SerializerProvider,
                2,
                path
                );
        }

        private sealed class DefaultProvider: IDataSerializerProvider
        {
            public XmlSerializer GetSerializerByType(Type type)
            {
                // This throws KeyNotFoundException for any type other than the three registered in
                // the static constructor.
                return Serializers[type];
            }

            public XmlSerializer LegacySerializer
            {
                // No legacy serializer is offered; only the per-type lookup and the current
                // serializer are available.
                get { return null; }
            }

            public XmlSerializer CurrentSerializer
            {
                get { return Serializers[mCurrentType]; }
            }
        }
    }
}
