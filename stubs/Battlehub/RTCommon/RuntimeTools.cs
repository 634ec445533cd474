// Stand-in for Battlehub's RuntimeTools: the current tool, the tool in use, whether the view is being moved.
namespace Battlehub.RTCommon
{
    public class RuntimeTools
    {
        public event RTEEvent ToolChanged;

        private RuntimeTool current = RuntimeTool.Move;

        public RuntimeTool Current
        {
            get => current;
            set { if (current == value) return; current = value; ToolChanged?.Invoke(); }
        }

        public object ActiveTool { get; set; }
        public bool IsViewing { get; set; }
        public bool IsLocked { get; set; }
    }
}
