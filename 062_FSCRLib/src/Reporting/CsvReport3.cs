/*
 * Writes file-system events as CSV: Build writes one header line and then one row per event into
 * the CsvBuilder. Each row turns the event's change type into an action label, splits its object
 * path into a server part and the remaining path, joins its who, when and from entries, and
 * renders all of its property details into one text cell. The From column is written in the header
 * and in every row only when includeFrom is true, which keeps the columns aligned. The helpers are
 * static and share no state; that flag is the only instance state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;

using FSCRLib.DatabaseManagement.NG;
using FSCRLib.ShareAnalysis;
using FSCRLib.Properties;


namespace FSCRLib.Reporting
{
    /// <summary>
    /// Create a report by *.csv format.
    /// </summary>
    internal class CsvReport3
    {
        /// <summary>
        /// Include the From column into a report, if true. Default is false.
        /// </summary>
        private bool includeFrom = false;

        /// <summary>
        /// Adds data to CSV report.
        /// </summary>
        /// <param name="builder"></param>
        /// <param name="fsEvents"></param>
        internal void Build(CsvBuilder builder, IEnumerable<FsEvent> fsEvents)
        {
            // fsEvents must not be null, because the foreach below would throw; an empty sequence
            // produces a CSV holding only the header line.
            FsEvent fsEvent = new FsEvent();

            // The header is written before any row, and its null check on builder makes Build fail
            // before anything is appended.
            AddTableHeader(builder);

            foreach (FsEvent item in fsEvents)
            {
                fsEvent = item;
                AddRow(builder, fsEvent);
            }
        }

        /// <summary>
        /// Add the Table Header.
        /// </summary>
        /// <param name="builder"></param>
        private void AddTableHeader(CsvBuilder builder)
        {
            // This is the first call Build makes, so a null builder is rejected here before any
            // event is read.
            if (builder == null)
            {
                throw new ArgumentNullException(TechnicalResources.EX_CSV_REPORT_BUILDER);
            }

            builder.AppendValue(TechnicalResources.Action);
            builder.AppendValue(TechnicalResources.Object_type);
            builder.AppendValue(TechnicalResources.STR_OBJECT_PATH_CAPTION);
            builder.AppendValue(TechnicalResources.STR_SERVER_NAME_CAPTION_WITHOUT);
            builder.AppendValue(TechnicalResources.Who);
            builder.AppendValue(TechnicalResources.When);
            // This test must stay the same as the one in AddRow, or the rows would have a
            // different column count from the header.
            if (includeFrom)
            {
                builder.AppendValue(TechnicalResources.STR_FROM_COLUMN_HEADER);
            }
            builder.AppendValue(TechnicalResources.Detail);
            builder.InsertNewLine();
        }

        protected void AddRow(CsvBuilder builder, FsEvent fsEvent)
        {
            string value, who, from, when, eventObjectType, server, action;

            if (builder == null)
            {
                throw new ArgumentNullException(TechnicalResources.EX_CSV_REPORT_BUILDER);
            }

            if (fsEvent == null)
            {
                throw new ArgumentNullException(TechnicalResources.EX_CSV_REPORT_FS_EVENT);
            }

            // Each row is laid out as action, object type, path, server, who, when, the optional
            // from and then detail, matching the header order.
            action = GetActionString(fsEvent.ChangeType);
            who = TechnicalResources.Unknown;
            // The who names are joined with SettingsConstants.PLURAL_DELIMITER, so two entries "a"
            // and "b" give "a", the delimiter, then "b"; an empty WhoData collection gives an
            // empty cell rather than Unknown.
            who = GetWhoString(fsEvent.WhoData);
            when = TechnicalResources.Unknown;
            from = GetFromString(fsEvent.WhoData);
            // The when values are converted to local time and formatted in the current culture
            // before being joined.
            when = GetWhenString(fsEvent.WhoData);
            eventObjectType = TechnicalResources.Unknown;

            // A null or empty object type leaves the cell as Unknown.
            if (!string.IsNullOrEmpty(fsEvent.ObjectType))
            {
                eventObjectType = fsEvent.ObjectType;
            }

            string objectPath = TechnicalResources.Unknown;
            server = TechnicalResources.Unknown;
            // With a null or empty path, both the path and server cells read Unknown; otherwise
            // the server part is taken from the path and then removed from it, so the server is
            // not repeated in the path column.
            if (!string.IsNullOrEmpty(fsEvent.ObjectPath))
            {
                server = ShareAnalysis.ShareHelper.GetServerPart(fsEvent.ObjectPath);
                objectPath = FsEvent.GetPathWithoutServerName(fsEvent.ObjectPath, server);
            }

            // The order of these appends must match AddTableHeader.
            builder.AppendValue(action);
            builder.AppendValue(eventObjectType);
            builder.AppendValue(objectPath);
            builder.AppendValue(server);
            builder.AppendValue(who);
            builder.AppendValue(when);

            if (includeFrom)
            {
                builder.AppendValue(from);
            }

            // An event with no details gets an empty detail cell, not None.
            value = string.Empty;
            if (fsEvent.Details.Count > 0)
            {
                foreach (FsDetail detail in fsEvent.Details)
                {
                    // Each detail adds its own line, so several details make a multi-line cell; a
                    // change type that GetValueString does not handle contributes only a newline.
                    value += GetValueString(fsEvent.ChangeType, detail) + Environment.NewLine;
                }

                value = Funcs.TrimEmptyChars(value);
                // If nothing is left after Funcs.TrimEmptyChars, the cell reads None.
                if (!string.IsNullOrEmpty(value))
                {
                    // Modify detail lines are written as they are; Add and Remove lines are
                    // wrapped in a caption format; other change types are left unchanged.
                    if ((fsEvent.Details.Count != 0) && (fsEvent.ChangeType != ChangeType.Modify))
                    {
                        if (fsEvent.ChangeType == ChangeType.Add)
                        {
                            value = Funcs.CurrentCultureFormatter(TechnicalResources.STR_ADD_IN_DETAIL_CAPTION_PLAIN, value);
                        }
                        else if (fsEvent.ChangeType == ChangeType.Remove)
                        {
                            value = Funcs.CurrentCultureFormatter(TechnicalResources.STR_DEL_IN_DETAIL_CAPTION_PLAIN,
                                value);
                        }
                    }
                }
                else
                {
                    value = TechnicalResources.None;
                }
            }

            builder.AppendValue(value);
            builder.InsertNewLine();
        }

        /// <summary>
        /// Extracts Who Strings.
        /// </summary>
        /// <param name="whoData"></param>
        /// <returns></returns>
        protected static string GetWhoString(ICollection<WhoData> whoData)
        {
            WhoData who = new WhoData();
            StringBuilder whoSb = new StringBuilder();

            // whoData must not be null; each entry adds one name, with the delimiter placed only
            // between entries.
            foreach (WhoData obj in whoData)
            {
                who = obj;
                if (whoSb.Length != 0)
                {
                    whoSb.Append(SettingsConstants.PLURAL_DELIMITER);
                }

                whoSb.Append(who.Who);
            }

            return whoSb.ToString();
        }

        /// <summary>
        /// Extracts When strings.
        /// </summary>
        /// <param name="whoData"></param>
        /// <returns></returns>
        protected static string GetWhenString(ICollection<WhoData> whoData)
        {
            WhoData who = new WhoData();
            StringBuilder whenSb = new StringBuilder();

            foreach (WhoData obj in whoData)
            {
                who = obj;
                if (whenSb.Length != 0)
                {
                    whenSb.Append(SettingsConstants.PLURAL_DELIMITER);
                }

                // When is converted with ToLocalTime, so the text depends on the time zone of the
                // machine that builds the report.
                whenSb.Append(who.When.ToLocalTime().ToString(CultureInfo.CurrentCulture));
            }

            return whenSb.ToString();
        }

        /// <summary>
        /// Extracts From strings.
        /// </summary>
        /// <param name="whoData"></param>
        /// <returns></returns>
        protected static string GetFromString(ICollection<WhoData> whoData)
        {
            WhoData who = new WhoData();
            StringBuilder fromSb = new StringBuilder();

            foreach (WhoData obj in whoData)
            {
                who = obj;
                if (fromSb.Length != 0)
                {
                    fromSb.Append(SettingsConstants.PLURAL_DELIMITER);
                }

                fromSb.Append(who.From);
            }

            return fromSb.ToString();
        }

        /// <summary>
        /// Gets the Action string.
        /// </summary>
        /// <param name="changeType"></param>
        /// <returns></returns>
        private static string GetActionString(ChangeType changeType)
        {
            // Any change type not listed in the switch keeps the Unknown label.
            string action = TechnicalResources.Unknown;
            switch (changeType)
            {
                case ChangeType.Add:
                    action = SettingsConstants.SUCH_AS_ADDED;
                    break;
                case ChangeType.AddFailed:
                    action = SettingsConstants.SUCH_AS_FAILED_TO_ADD;
                    break;
                case ChangeType.Remove:
                    action = SettingsConstants.SUCH_AS_REMOVED;
                    break;
                case ChangeType.RemoveFailed:
                    action = SettingsConstants.SUCH_AS_FAILED_TO_REMOVE;
                    break;
                case ChangeType.Modify:
                    action = SettingsConstants.SUCH_AS_MODIFIED;
                    break;
                case ChangeType.ModifyFailed:
                    action = SettingsConstants.SUCH_AS_FAILED_TO_MODIFY;
                    break;
                case ChangeType.Move:
                    action = SettingsConstants.SUCH_AS_MOVED;
                    break;
                case ChangeType.MoveFailed:
                    action = SettingsConstants.SUCH_AS_FAILED_TO_MOVE;
                    break;
                case ChangeType.Rename:
                    action = SettingsConstants.SUCH_AS_RENAMED;
                    break;
                case ChangeType.RenameFailed:
                    action = SettingsConstants.SUCH_AS_FAILED_TO_RENAME;
                    break;
                case ChangeType.Read:
                    action = SettingsConstants.SUCH_AS_READ;
                    break;
                case ChangeType.ReadFailed:
                    action = SettingsConstants.SUCH_AS_FAILED_TO_READ;
                    break;
            }

            return action;
        }

        /// <summary>
        /// Gets a Value string.
        /// </summary>
        /// <param name="changeType"></param>
        /// <param name="fsDetail"></param>
        /// <returns></returns>
        private static string GetValueString(ChangeType changeType, FsDetail fsDetail)
        {
            string value = string.Empty;

            // For Modify, Rename and Move, the format is chosen by IsMulti and by which of OldVal
            // and NewVal are non-null.
            if ((changeType == ChangeType.Modify) || (changeType == ChangeType.Rename
                || (changeType == ChangeType.Move)))
            {
                if (fsDetail.IsMulti)
                {
                    // For multi-valued properties with both values present, the format gets the
                    // property name, then NewVal, then OldVal, in that argument order.
                    if ((fsDetail.OldVal != null) && (fsDetail.NewVal != null))
                    {
                        value += Funcs.Formatter(TechnicalResources.STR_VALUE_BEFORE_AFTER, fsDetail.PropName,
                            fsDetail.NewVal, fsDetail.OldVal);
                    }
                    else
                        if (fsDetail.OldVal != null)
                    {
                        value += Funcs.Formatter(TechnicalResources.STR_VALUE_BEFORE, fsDetail.PropName,
                            fsDetail.OldVal);
                    }
                    else
                        if (fsDetail.NewVal != null)
                    {
                        value += Funcs.Formatter(TechnicalResources.STR_VALUE_AFTER, fsDetail.PropName,
                            fsDetail.NewVal);
                    }
                }
                else
                {
                    // For single-valued properties, the pair format gets the old value before the
                    // new one.
                    if ((fsDetail.OldVal != null) && (fsDetail.NewVal != null))
                    {
                        value += Funcs.Formatter(TechnicalResources.STR_VALUE_PAIR, fsDetail.PropName,
                            fsDetail.OldVal, fsDetail.NewVal);
                    }
                    else
                        if (fsDetail.OldVal != null)
                    {
                        value += Funcs.Formatter(TechnicalResources.STR_VALUE_DEL_PLAIN, fsDetail.PropName,
                            fsDetail.OldVal);
                    }
                    else
                        if (fsDetail.NewVal != null)
                    {
                        value += Funcs.Formatter(TechnicalResources.STR_VALUE_ADD_PLAIN, fsDetail.PropName,
                            fsDetail.NewVal);
                    }
                    else
                    {
                        // When neither value is present, a fixed English sentence naming the
                        // property is used instead of a resource string.
                        value += Funcs.CultureFormatter(CultureInfo.CurrentCulture,
                            "Property '{0}' was changed.", fsDetail.PropName);
                    }
                }
            }
            else
                if (changeType == ChangeType.Add)
            {
                // Add uses NewVal only, without checking IsMulti or null.
                value += Funcs.Formatter(TechnicalResources.STR_VALUE_ADD, fsDetail.PropName, fsDetail.NewVal);
            }
            else
                if (changeType == ChangeType.Remove)
            {
                value += Funcs.Formatter(TechnicalResources.STR_VALUE_ADD, fsDetail.PropName, fsDetail.OldVal);
            }
            else
                if ((changeType == ChangeType.RenameFailed) || (changeType == ChangeType.MoveFailed))
            {
                // RenameFailed and MoveFailed use NewVal; any other type, such as Read or
                // AddFailed, returns an empty string.
                value += Funcs.Formatter(TechnicalResources.STR_VALUE_FAILED_ADD_PLAIN, fsDetail.PropName,
                    fsDetail.NewVal);
            }

            return value;
        }
    }
}
