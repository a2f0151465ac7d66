using System;
using System.Collections.Generic;

/// <summary>
/// The notifier's state file: when the daily report was last sent, the archives of the last alerts and
/// the last merge of small dumps.
/// </summary>
public class StatesOfNotifier
{
    public DateTime isToday3amNotificationCompl;
    public List<string> last_arc_files = new List<string>();
    public DateTime LastJunkMerge;
}

/// <summary>
/// The state file's older format, read once and written back as StatesOfNotifier.
/// </summary>
public class states_of_notifier
{
    public DateTime is_today_3am_notification_compl;
    public List<string> last_arc_files = new List<string>();
}
