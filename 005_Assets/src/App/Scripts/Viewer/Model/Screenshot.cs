/*
 * Plain data record pairing a screenshot string with id and author.
 */
namespace WelmeTor.Viewer.Model
{
	public class Screenshot
    {
		public string id;
		public string screenshot;
		public string author;
	}
}
