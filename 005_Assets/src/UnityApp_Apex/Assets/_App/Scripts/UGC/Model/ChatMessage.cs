namespace WelmeTor.UGC
{
    // A chat message of the session, stored as user-generated content.
    public class ChatMessage
    {
        public string text;

        public ChatMessage() { }

        public ChatMessage(string text)
        {
            this.text = text;
        }
    }
}
