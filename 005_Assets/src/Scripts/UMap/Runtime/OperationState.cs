/// <summary>
/// States of an operation, numbered 0–4; a default-initialised field starts as Idle.
/// </summary>
public enum OperationState { Idle, downloading, success, error, disposed }
