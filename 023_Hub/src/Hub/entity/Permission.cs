/*
 * Create, read, update and delete flags; each is false unless set.
 */
namespace WelmeTor.Common.Hub
{
    public class Permission
    {
        public bool Create;
        public bool Read;
        public bool Update;
        public bool Delete;
    }
}
