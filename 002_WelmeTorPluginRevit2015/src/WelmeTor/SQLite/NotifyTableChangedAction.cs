/*
 * Kind of row change reported for a table: insert, update or delete.
 */
namespace WelmeTor.SQLite
{
    public enum NotifyTableChangedAction
    {
        Insert = 0,
        Update = 1,
        Delete = 2,
    }
}
