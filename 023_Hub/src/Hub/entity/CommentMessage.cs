/*
 * Comment text with its author, its own ID and a ReplyTo ID.
 */
namespace WelmeTor.Common.Hub
{
    public class CommentMessage
    {
        public string Comment;
        public string CommentAuthor;
        public string ID;
        public string ReplyTo;
    }
}
