namespace PrivaLio.DataBase.FS
{
    /// <summary>
    /// What DBSaver.SaveToDB saves for the file-system product: the changes and the accesses of one
    /// snapshot.
    /// </summary>
    public class FSObjectDBSave
    {
        public FSChanges fschanges;
        public FSAccesses fsaccess;
    }
}
