/*
 * Provides the column names for logged mailbox events, keyed by position from 0. Every change type
 * starts with the eight logon fields, followed by the field group for that type. GetDataFields
 * builds each dictionary the first time a type is asked for and caches it in _changeFields, so
 * later calls return that same instance. The error layout is fixed and filled once by the static
 * constructor.
 */
using System.Collections.Generic;

namespace PrivaLio.NOMBA
{
	static public class EventFields
	{
		/// <summary>
		/// Keys the error fields by their array index: 0 "Logon Status", 1 "Logging timestamp", 2
		/// "Error".
		/// </summary>
		static EventFields()
		{
			for (int i = 0; i < _errorFields.Length; i++)
			{
				_error_fields.Add(i, _errorFields[i]);
			}
		}

		#region -  array descriptions -

		readonly static string[] _logOnFields = { "Logon Status",
													"Logging timestamp",
													"UPN", 
													"Client IP",
													"Server Name",
													"User domain",
													"Mailbox DN",
													"LegacyDN"};


		readonly static string[] _folderFields = { "EntryID",
													"Folder Path"
													};


		readonly static string[] _move_copy_folder_fields = { "Folder EntryID",
															"Source Folder Path",
															"Target Folder Path",
															"Source server" };


		readonly static string[] _move_copy_folder_fields_between_MB_fields = { "Folder EntryID",
													"Source Folder Path",
													"Target Folder Path",
													"Source folderDNandLegacyDN",
													"Source server",
													"Destination mailbox DN and LegacyDN"
													};


		readonly static string[] _move_copy_message_fields = { "Item full path",
														"Source Folder Path",
														"Target Folder Path",
														"Source server",
														"Subject",
														"MessageClass" };


		readonly static string[] _move_copy_message_fields_between_MB = { "Item full path",
														"Source Folder Path",
														"Target Folder Path",
														"Source folderDNandLegacyDN",
														"Source server",
														"Destination mailbox DN and LegacyDN",
														"Subject",
														"MessageClass", };

		readonly static string[] _message_submit_fields = { "EntryID",
													"Subject",
													"ClientSubmitTime",
													"MessageClass",
													"SenderName",
													"SentTime",
													"ReceivedTime" };


		readonly static string[] _folder_message_fields = { "EntryID",
														"Subject",
														"MessageClass",
														"SenderName",
														"SentTime",
														"ReceivedTime",
														"Folder Path"};


		readonly static string[] _changed_message_saved = { "EntryID",
													"Subject",
													"MessageClass",
													"SenderName",
													"SentTime",
													"ReceivedTime" };


		readonly static string[] _errorFields = { "Logon Status",
													"Logging timestamp",
													"Error" };

		#endregion


		/// <summary>
		/// Cache of built field maps, one per change type, filled lazily by GetDataFields.
		/// </summary>
		static readonly Dictionary<ChangeType, Dictionary<int, string>> _changeFields =
			new Dictionary<ChangeType, Dictionary<int, string>>();
		static readonly Dictionary<int, string> _error_fields = new Dictionary<int, string>();

		public static Dictionary<int, string> ErrorFields
		{
			get { return _error_fields; }
		}

		/// <summary>
		/// Callers get the cached dictionary itself, so any change a caller makes to it shows up in
		/// later calls for the same type.
		/// </summary>
		public static Dictionary<int, string> GetDataFields(ChangeType chType)
		{
			if (_changeFields.ContainsKey(chType))
				return _changeFields[chType];

			Dictionary<int, string> res = new Dictionary<int, string>();
			// Running key that continues across the logon and type-specific loops, so keys stay
			// contiguous from 0.
			int i = 0;
			{
				// The eight logon fields always take keys 0 to 7.
				for (int j = 0; j < _logOnFields.Length; j++)
				{
					res.Add(i, _logOnFields[j]);
					i++;
					continue;
				}
				// The type-specific group starts at key 8; for example actFolderOpen adds 8
				// "EntryID" and 9 "Folder Path", giving ten keys.
				switch (chType)
				{
					// These four folder actions share the two-field folder layout.
					case ChangeType.actFolderOpen:
					case ChangeType.actFolderDeleted:
					case ChangeType.actAllFolderContentsDeleted:
					case ChangeType.actFolderCreated:
						{
							for (int j = 0; j < _folderFields.Length; j++)
							{
								res.Add(i, _folderFields[j]);
								i++;
							}
						}
						break;
					case ChangeType.actMessageSubmit:
						for (int j = 0; j < _message_submit_fields.Length; j++)
						{
							res.Add(i, _message_submit_fields[j]);
							i++;
						}
						break;
					case ChangeType.actMessageOpened:
						for (int j = 0; j < _folder_message_fields.Length; j++)
						{
							res.Add(i, _folder_message_fields[j]);
							i++;
						}
						break;
					// Saving, deleting and creating a message share one six-field layout without a
					// folder path.
					case ChangeType.actChangedMessageSaved:
					case ChangeType.actMessageDeleted:
					case ChangeType.actMessageCreatedAndSaved:
						for (int j = 0; j < _changed_message_saved.Length; j++)
						{
							res.Add(i, _changed_message_saved[j]);
							i++;
						}
						break;
					case ChangeType.actMessageMoveCopy:
						for (int j = 0; j < _move_copy_message_fields.Length; j++)
						{
							res.Add(i, _move_copy_message_fields[j]);
							i++;
						}
						break;
					case ChangeType.actFolderMoveCopy:
						for (int j = 0; j < _move_copy_folder_fields.Length; j++)
						{
							res.Add(i, _move_copy_folder_fields[j]);
							i++;
						}
						break;
					// Between-mailbox variants add source DN and destination mailbox columns, so
					// their later columns sit at different keys than the single-mailbox layouts.
					case ChangeType.actMessageMoveCopyBetweenMBX:
						for (int j = 0; j < _move_copy_message_fields_between_MB.Length; j++)
						{
							res.Add(i, _move_copy_message_fields_between_MB[j]);
							i++;
						}
						break;
					case ChangeType.actFolderMoveCopyBetweenMBX:
						for (int j = 0; j < _move_copy_folder_fields_between_MB_fields.Length; j++)
						{
							res.Add(i, _move_copy_folder_fields_between_MB_fields[j]);
							i++;
						}
						break;
				}
				// A change type matching no case is cached with just the eight logon fields.
				_changeFields[chType] = res;
				return res;
			}
		}
	}
}
