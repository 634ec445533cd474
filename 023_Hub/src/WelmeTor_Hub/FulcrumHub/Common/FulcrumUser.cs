/*
 * User account summary: name parts, login, email and numeric id.
 */
namespace WelmeTor.Common.Hub.Fulcrum {
	public class FulcrumUser {
		public string name;
		public string surname;
		public string userName;
		public string emailAddress;
		public int id;
	}

}
