using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

namespace Ellavan.Spa.Core.Logging
{
    [GeneratedCodeAttribute("PInvoke", "1.0")]
    [SuppressMessageAttribute("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores", Justification = "This name is too good to miss!")]
    public static class NativeConstants
    {
        #region Categories
        public const int CATEGORY_GENERAL = 1;
        public const int CATEGORY_AGENT = 2;
        public const int CATEGORY_COLLECT_DATA = 3;
        public const int CATEGORY_DATABASE = 4;
        public const int CATEGORY_MEMBERSHIP = 5;
        public const int CATEGORY_SUBSCRIPTION = 6;
        public const int CATEGORY_EMAIL = 7;
        public const int CATEGORY_REPOSITORY = 8;
        #endregion //Categories


        #region Host service messages
        public const int HOST_COMMON_START_SERVICE_SUCCESS = 1101;
        public const int HOST_COMMON_STOP_SERVICE_SUCCESS = 1102;
        public const int HOST_COMMON_SERVICE_UNEXPECTED_ERROR = 1103;
        public const int HOST_COMMON_UNEXPECTED_ERROR = 1104;
        public const int HOST_COMMON_CONFIGURATION_SERVICE_CONNECTION_ERROR = 1105;
        public const int HOST_ADD_INSTANCE_ERROR = 1108;
        public const int HOST_UPGRADE_INSTANCE_ERROR = 1109;
        public const int HOST_VALIDATE_INSTANCE_ERROR = 1110;
        public const int HOST_REMOVE_INSTANCE_ERROR = 1111;
        public const int HOST_CONFIGURATION_HAS_DUPLICATED_ITEMS = 1112;
        public const int HOST_SYNC_TASK_INCOMPLETE = 1113;

        public const int HOST_UNEXPECTED_ERROR = 1119;
        public const int HOST_CONFIGURATION_SERVICE_CONNECTION_ERROR = 1120;
		public const int HOST_SEND_MAIL_ERROR = 1121;
		public const int HOST_SEND_MAIL_UNEXPECTED_ERROR = 1122;
        public const int HOST_DELETE_TEMPORARY_DATA_ERROR = 1123;
		public const int HOST_OPEN_REPOSITORY_OBJECT_ERROR = 1124;
		public const int HOST_LOAD_REPOSITORY_RECORD_ERROR = 1125;
        public const int HOST_CONNECT_INSTANCE_ERROR = 1126;

		public const int HOST_SIT_COMMON_ERROR = 1127;
		public const int HOST_SIT_COMMON_WARNING = 1128;

		public const int HOST_SIT_CONTAINER_ERROR = 1129;
		public const int HOST_SIT_CONTAINER_WARNING = 1130;

		public const int HOST_SIT_ITEM_ERROR = 1131;
		public const int HOST_SIT_ITEM_WARNING = 1132;

		public const int HOST_SIT_CONTAINER_IMPORT_HISTORICAL_SESSION_ERROR = 1133;
		public const int HOST_SIT_ITEM_IMPORT_HISTORICAL_SESSION_WARNING = 1134;
		public const int HOST_SIT_ITEM_IMPORT_HISTORICAL_SESSION_ERROR = 1135;
		#endregion //Host service messages


		#region Collector service messages
		public const int START_SERVICE_SUCCESS = 1201;
        public const int STOP_SERVICE_SUCCESS = 1202;
        public const int SERVICE_UNEXPECTED_ERROR = 1203;
        public const int REMOTE_SERVICE_CONNECTION_ERROR = 1204;
        public const int UNEXPECTED_ERROR = 1205;
        public const int AGENT_NOT_FOUND_ERROR = 1206;
        public const int AGENT_VERSION_MISMATCH_ERROR = 1207;
        public const int AGENT_DEPLOYED_ERROR = 1208;

        public const int CANNOT_GET_SHAREPOINT_GROUPS_ERROR = 1209;
        public const int CANNOT_GET_SHAREPOINT_ROLES_ERROR = 1210;
        public const int UPDATE_SECURITY_CACHE_ERROR = 1211;

        public const int COLLECT_CONTENT_EVENTS_UNEXPECTED_ERROR = 1212;
        public const int COLLECT_SECURITY_EVENTS_UNEXPECTED_ERROR = 1213;
        public const int CREATE_MEMBERSHIP_PROVIDER_ERROR = 1216;
		public const int CLEAR_MEMBERSHIP_HISTORY_ERROR = 1217;
        public const int UNEXPECTED_MEMBERSHIP_ERROR = 1218;
		public const int RESOLVE_MEMBERSHIP_ERROR = 1219;

		public const int COLLECT_SNAPSHOT_DATA_ERROR = 1225;
        public const int COMPARE_SNAPSHOT_DATA_ERROR = 1226;
        public const int COPY_EVENTS_FILE_ERROR = 1227;
        public const int COPY_EVENTS_FILES_UNEXPECTED_ERROR = 1228;
        public const int MOVE_SNAPSHOT_TO_REPOSITORY_UNEXPECTED_ERROR = 1229;
        public const int DELETE_EVENT_FILE_ERROR = 1230;
        public const int DELETE_TEMPORARY_DATA_ERROR = 1231;
        public const int GENERATE_REPOSITORY_REPORT_UNEXPECTED_ERROR = 1232;

        public const int LOAD_CACHE_ERROR = 1234;
        public const int SAVE_CACHE_ERROR = 1235;
        public const int SHAREPOINT_EVENT_PARSE_ERROR = 1236;
        public const int CANNOT_GET_SHAREPOINT_CONTENT_EVENTS_ERROR = 1237;
        public const int CANNOT_GET_SHAREPOINT_SECURITY_EVENTS_ERROR = 1238;
        public const int INVALID_SHAREPOINT_LOG_TRIM_PERIOD = 1239;
        public const int CANNOT_GET_SHAREPOINT_SITE_COLLECTION_CONFIGURATION_ERROR = 1240;
        public const int INVALID_SHAREPOINT_SITE_COLLECTION_SECURITY_CONFIGURATION = 1241;

        public const int SITE_COLLECTION_ADD_CONFIGURATION_ERROR = 1242;
        public const int SITE_COLLECTION_ADD_OPERATIONS_ERROR = 1243;
        public const int SITE_COLLECTION_REMOVE_CONFIGURATION_ERROR = 1244;
        public const int SITE_COLLECTION_REMOVE_OPERATIONS_ERROR = 1245;

        public const int OPEN_REPOSITORY_OBJECT_ERROR = 1247;
        public const int LOAD_REPOSITORY_RECORD_ERROR = 1248;

        public const int CANNOT_GET_WEB_APPLICATION_BY_URL_ERROR = 1250;

        public const int GET_WEB_APPLICATION_BY_URL_UNEXPECTED_ERROR = 1251;
        public const int GET_WEB_APPLICATIONS_UNEXPECTED_ERROR = 1252;
        public const int CANNOT_GET_PARENT_WEB_APPLICATION_ERROR = 1253;
        public const int GET_PARENT_WEB_APPLICATION_UNEXPECTED_ERROR = 1254;

        public const int CANNOT_GET_SITE_COLLECTION_BY_URL_ERROR = 1255;

        public const int GET_SITE_COLLECTION_BY_URL_UNEXPECTED_ERROR = 1256;
        public const int GET_SITE_COLLECTIONS_UNEXPECTED_ERROR = 1257;
        public const int GET_CENTRAL_ADMINISTRATION_WEB_APPLICATION_ERROR = 1258;
        public const int INVALID_SNAPSHOT_ERROR = 1259;

        public const int GET_FARM_DATA_ERROR = 1260;
        public const int GET_WEB_APPLICATION_DATA_ERROR = 1261;
        public const int GET_SITE_COLLECTION_DATA_ERROR = 1262;
        public const int GET_FARM_FEATURE_DATA_ERROR = 1263;
        public const int GET_FARM_SOULTION_DATA_ERROR = 1264;
        public const int GET_WEB_APPLICATION_PERMISSION_POLICY_ERROR = 1265;
        public const int GET_SERVER_DATA_ERROR = 1266;

        public const int FARM_DATA_COMPARE_ERROR = 1267;
        public const int WEB_APPLICATION_DATA_COMPARE_ERROR = 1268;
        public const int SITE_COLLECTION_DATA_COMPARE_ERROR = 1269;
        public const int FARM_FEATURE_DATA_COMPARE_ERROR = 1270;
        public const int FARM_SOLUTION_DATA_COMPARE_ERROR = 1271;
        public const int WEB_APPLICATION_PERMISSION_POLICY_COMPARE_ERROR = 1272;
        public const int SERVER_DATA_COMPARE_ERROR = 1273;
        public const int CANNOT_GET_FOREST_NAME_ERROR = 1274;

        public const int AGENT_NOT_DEPLOYED_ALREADY = 1275;
        public const int SET_REMOTE_CONFIGURATION_ERROR = 1276;

        public const int PROVIDER_ENABLED = 1277;
        public const int PROVIDER_DISABLED = 1278;
        public const int STORE_EVENTS_TO_AUDIT_ACRHIVE_ERROR = 1280;
        public const int DELETE_AUDIT_ARCHIVE_FILE_ERROR = 1281;
        public const int OPEN_AUDIT_ARCHIVE_POSITION_FILE_ERROR = 1283;
		public const int SYNC_TASK_INCOMPLETE2 = 1284;

        public const int CANNOT_GET_WEB_SITE_BY_URL_ERROR = 1285;
        public const int GET_WEB_SITE_BY_URL_UNEXPECTED_ERROR = 1286;
        public const int INVALID_SHAREPOINT_SITE_COLLECTION_VIEW_CONFIGURATION = 1287;
        public const int CANNOT_GET_SHAREPOINT_VIEW_EVENTS_ERROR = 1288;
        public const int COLLECT_VIEW_EVENTS_UNEXPECTED_ERROR = 1289;
        public const int CANNOT_DELETE_SHAREPOINT_EVENTS_ERROR = 1290;
        public const int CONFIGURATION_SERVICE_CONNECTION_ERROR = 1291;

        public const int CANNOT_GET_SHAREPOINT_CONTENT_EVENTS_RECEIVER_ERROR = 1292;

        public const int COLLECT_SIT_ERROR = 1293;
        public const int COLLECT_SIT_FAILED = 1294;
        public const int COLLECT_SIT_WARNING = 1295;		
		#endregion

		// Reports events processing
		public const int COLLECT_TASK_START = 2010;
		public const int COLLECT_TASK_COMPLETE_SUCCESS = 2011;
		public const int COLLECT_TASK_COMPLETE_WARNING = 2012;

		public const int COLLECT_TASK_COMPLETE_ERROR = 2013;
	}
}
