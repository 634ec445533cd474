/*
 * Plain data record for a comment, its author, images and element.
 */
namespace WelmeTor.Viewer.Model
{
	public class Comment
    {
		public string id;
		public string author;
		public string screenshot;
		public string thumbnail;
		public string elementId;
		public string comment;
	}
}
