/// <summary>
/// Aliases share values: none and idle equal wait (0), ready and updateCompleted equal complete
/// (2), destroyed equals disposed (4), so start=3 sorts after complete.
/// </summary>
public enum LoadState { wait, working, complete, start, disposed, none = wait, idle = wait, ready = complete, updateCompleted = complete, destroyed = disposed }
