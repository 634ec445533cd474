/*
 * Plain data record for a layer: id, name, selection flag.
 */
namespace WelmeTor.Viewer.Model
{
	public class Layer
	{
		public int id;
		public string name;
		public bool isSelected;
	}
}
