/// <summary>
/// Holds one menu entry's label, category, priority and enabled flag along with its action. The
/// three-argument constructor stores a result-producing delegate, the two-argument one a plain
/// action, and neither sets ExecuteWithArgs.
/// </summary>
public class MenuCommand
{
    public System.Action Execute;
    public System.Func<JsonNode2> CreateResult;
    public System.Action<JsonObject> ExecuteWithArgs;
    public string Label;
    public string Category;
    public int Priority;
    public bool IsEnabled = true;

    public MenuCommand(string category, string label, System.Func<JsonNode2> createResult)
    {
        this.Category = category;
        this.Label = label;
        this.CreateResult = createResult;
    }

    public MenuCommand(string label, System.Action execute)
    {
        this.Label = label;
        this.Execute = execute;
    }
}
