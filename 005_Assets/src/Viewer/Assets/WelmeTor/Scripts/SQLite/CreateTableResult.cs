/*
 * Tells whether a table was newly created or an existing one was migrated.
 */
namespace WelmeTor.SQLite {
    public enum CreateTableResult {
        Created = 0,
        Migrated = 1
    }
}
