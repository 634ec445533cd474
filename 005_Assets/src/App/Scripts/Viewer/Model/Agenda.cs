/*
 * Plain data record for an agenda entry: id, name, visibility.
 */
namespace WelmeTor.Viewer.Model
{
	public class Agenda
	{
		public int id;
		public string name;
		public bool visibility;
	}
}
