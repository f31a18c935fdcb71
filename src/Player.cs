/// <summary>
/// Three values; None is first, so it is the default.
/// </summary>
public enum Player {
    None,
    Human,
    AI
}
